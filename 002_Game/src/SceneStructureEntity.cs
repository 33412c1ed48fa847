/*
 * Describes one placed structure and keeps it in PlayerPrefs. The constructor records the model,
 * the occupied cells and an optional saved guid. Init builds a state machine for this structure
 * with a load state and a loop state, and starts the load state. A structure without a saved guid
 * gets a new one and saves itself on the first OnLoadCommand, which the loop state raises after
 * the load state has set ViewProtocol. The static helpers read or delete a saved structure by its
 * saved guid.
 */
using System;
using System.Collections.Generic;
using EntityService;
using StateMachineService;
using UniRx;
using UnityEngine;
using Zenject;

namespace Game
{
	[Obsolete]
	public class SceneStructureEntity : IEntity
	{
		/// <summary>
		/// The loop state's trigger and the load state's final TriggerFire both use this name.
		/// </summary>
		public const string LoopTriggerKey = "structure_loop_state";
		/// <summary>
		/// This key holds a string of saved guids, each followed by ';', for example "a;b;".
		/// </summary>
		public const string SavedStructureKey = "structure_guids";
		public readonly string ModelId;
		public readonly CellData[] OccupiedCells;
		public readonly EntityStats EntityStats;
		public readonly ReactiveCommand<SceneStructureEntity> OnLoadCommand;
		public readonly ReactiveCommand OnDestroyCommand;
		public readonly CompositeDisposable Disposable; 
		public List<ConnectorEntity> Connectors;
		public StructureViewProtocol ViewProtocol;
		/// <summary>
		/// This is new on every run, unlike SavedGuid, which keys the PlayerPrefs entries across
		/// runs.
		/// </summary>
		private readonly string _guid;
		private readonly IInstantiator _instantiator;
		private IStateMachine entityStateMachine;
		private const string _prefixStructurePositionSaveKey = "structure_position_";
		private const string _prefixModelSaveKey = "structure_save";
		public string SavedGuid { get; private set; }
		public string Guid => _guid;

		public SceneStructureEntity(IInstantiator instantiator, string modelId, CellData[] cells, string savedGuid = "")
		{
			_instantiator = instantiator;
			_guid = System.Guid.NewGuid().ToString();
			SavedGuid = savedGuid;
			ModelId = modelId;
			OccupiedCells = cells;
			
			EntityStats = new EntityStats();
			Disposable = new CompositeDisposable();
			OnLoadCommand = new ReactiveCommand<SceneStructureEntity>().AddTo(Disposable);
			OnDestroyCommand = new ReactiveCommand().AddTo(Disposable);
			
			Connectors = new List<ConnectorEntity>();
		}

		public SceneStructureEntity Init()
		{
			if (string.IsNullOrEmpty(SavedGuid))
			{
				SavedGuid = System.Guid.NewGuid().ToString();

				// The handler disposes its own subscription, so Save runs only on the first load
				// command.
				var disposable = new CompositeDisposable();
				OnLoadCommand.Subscribe((x) =>
				{
					Save();
					disposable.Dispose();
				}).AddTo(disposable);
			}

			var stateMachineTriggerBroker = _instantiator.Instantiate<SMTriggerBroker>();

			entityStateMachine = _instantiator.Instantiate<StateMachine>(new[] {stateMachineTriggerBroker});
			entityStateMachine.Add(_instantiator.Instantiate<StructureLoadState>(new[] { this }));
			entityStateMachine.Add(_instantiator.Instantiate<StructureLoopState>(new[] { this }).AddTrigger(new SMTrigger(LoopTriggerKey)));

			// The machine starts in the load state and reaches the loop state through the
			// LoopTriggerKey trigger.
			entityStateMachine.Change<StructureLoadState>();
			
			return this;
		}

		public void Dispose()
		{
			// The command is raised before Disposable is disposed, because the command and its
			// destroy handlers live in that collection.
			OnDestroyCommand.Execute();
			Disposable.Dispose();
		}

		/// <summary>
		/// ViewProtocol must already be set. The guid is appended to the list, so "a;b;" with guid
		/// c becomes "a;b;c;". Then the model id and the three position floats are written under
		/// keys that end in the guid.
		/// </summary>
		public void Save()
		{
			string structuresSaved = PlayerPrefs.GetString(SavedStructureKey);
			structuresSaved = $"{structuresSaved}{SavedGuid};";
			PlayerPrefs.SetString(SavedStructureKey, structuresSaved);
			PlayerPrefs.Save();
			
			PlayerPrefs.SetString(_prefixModelSaveKey + SavedGuid, ModelId);
			PlayerPrefs.SetFloat("structure_position_x_" + SavedGuid, ViewProtocol.Position.x);
			PlayerPrefs.SetFloat("structure_position_y_" + SavedGuid, ViewProtocol.Position.y);
			PlayerPrefs.SetFloat("structure_position_z_" + SavedGuid, ViewProtocol.Position.z);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Returns the saved model id and position. Missing keys come back as PlayerPrefs defaults:
		/// an empty string and zeros.
		/// </summary>
		public static (string, Vector3) LoadStructureData(string structureGuid)
		{
			string modelId = PlayerPrefs.GetString(_prefixModelSaveKey + structureGuid);
			float positionX = PlayerPrefs.GetFloat("structure_position_x_" + structureGuid);
			float positionY = PlayerPrefs.GetFloat("structure_position_y_" + structureGuid);
			float positionZ = PlayerPrefs.GetFloat("structure_position_z_" + structureGuid);

			var position = new Vector3(positionX, positionY, positionZ);
			return (modelId, position);
		}

		public static void ClearSavedData(string structureSavedGuid)
		{
			PlayerPrefs.DeleteKey(_prefixModelSaveKey + structureSavedGuid);
			PlayerPrefs.DeleteKey("structure_position_x_" + structureSavedGuid);
			PlayerPrefs.DeleteKey("structure_position_y_" + structureSavedGuid);
			PlayerPrefs.DeleteKey("structure_position_z_" + structureSavedGuid);
			
			// The list is rebuilt without the given guid, so clearing b from "a;b;c;" gives
			// "a;c;".
			string newSavedGuids = String.Empty;
			string structuresSaved = PlayerPrefs.GetString(SavedStructureKey);
			// Empty entries, such as the one after the trailing ';', are dropped.
			var savedGuids = structuresSaved.Split(';', StringSplitOptions.RemoveEmptyEntries);
			foreach (var savedGuid in savedGuids)
			{
				if(savedGuid != structureSavedGuid)
					newSavedGuids = $"{newSavedGuids}{savedGuid};";
			}
			PlayerPrefs.SetString(SavedStructureKey, newSavedGuids);
		}
	}
}
