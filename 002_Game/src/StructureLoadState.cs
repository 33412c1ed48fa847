/*
 * Loads a structure into the scene when the structure's state machine enters this state. Enter
 * waits for the material to load, reads the structure's settings model, seeds its processing
 * stats, spawns its view over the occupied cells and keeps the view protocol on the entity. It
 * then hooks cleanup onto the entity's destroy command, registers the entity, creates a connector
 * toward each neighbouring cell the model names, and fires the loop trigger that moves the machine
 * on. Enter is async void, so callers cannot await it, and the steps after the await run later.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using EntityService;
using Game.Models;
using ModelService;
using StateMachineService;
using UniRx;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Zenject;

namespace Game
{
	[Obsolete]
	public class StructureLoadState : State
	{
		private readonly IInstantiator _instantiator;
		private readonly EntityStorage _entityStorage;
		private readonly IModelStorage _modelStorage;
		private readonly StructureView.Factory _viewFactory;
		private SceneLocationEntity _locationEntity;
		private readonly SceneStructureEntity _structureEntity;

		public StructureLoadState(
			IInstantiator instantiator,
			EntityStorage entityStorage,
			IModelStorage modelStorage,
			StructureView.Factory factory,
			SceneStructureEntity structureEntity)
		{
			_instantiator = instantiator;
			_entityStorage = entityStorage;
			_modelStorage = modelStorage;
			_viewFactory = factory;
			_structureEntity = structureEntity;
		}

		public override async void Enter(params object[] args)
		{
			var mat = Addressables.LoadAssetAsync<Material>("BlueMat");
			await mat;
					
			_locationEntity = _entityStorage.GetSingleByType<SceneLocationEntity>();
			
			var model = _modelStorage.GetItem<StructureSettingsModel>(_structureEntity.ModelId);
			
			// The loop state reads these two stats, and the current time starts at zero.
			_structureEntity.EntityStats.Set("ProcessingTime", model.ProcessingTime);
			_structureEntity.EntityStats.Set("ProcessingTime_current", 0f);
			
			var cells = _structureEntity.OccupiedCells;

			// Width and depth are the footprint in cells times the cell size, and height uses the
			// cell's x size. A 2 by 3 model on 1 by 1 cells gives (2, 1, 3).
			var scale = new Vector3(model.Size.x * _locationEntity.CellSize.x,
									_locationEntity.CellSize.x,
									model.Size.y * _locationEntity.CellSize.y);
			// The position is the midpoint of the first and last occupied cells, so cells at
			// (0,0,0) and (2,0,2) give (1,0,1).
			var viewProtocol = new StructureViewProtocol()
			{
				Parent = _locationEntity.Container,
				Position = Vector3.Lerp(cells[0].WorldPos, cells[cells.Length - 1].WorldPos, 0.5f),
				Scale = scale,
				OnClickCommand = new ReactiveCommand(),
				OnPointerEnterCommand = new ReactiveCommand(),
				OnPointerExitCommand = new ReactiveCommand(),
				DespawnCommand = _structureEntity.OnDestroyCommand,
				Material = mat.Result
			};
			_viewFactory.Create(viewProtocol);
			_structureEntity.ViewProtocol = viewProtocol;
			
			// On destroy, connectors are removed, the save is cleared, the entity is unregistered
			// and the material is released.
			_structureEntity.OnDestroyCommand.Subscribe(x =>
			{
				// DestroyConnector removes from Connectors, so this foreach walks a copy.
				foreach(var connector in new List<ConnectorEntity>(_structureEntity.Connectors))
				{
					DestroyConnector(connector);
				}
				SceneStructureEntity.ClearSavedData(_structureEntity.SavedGuid);
				_entityStorage.UnRegisterEntityWithType(_structureEntity, typeof(SceneStructureEntity));
				Addressables.Release(mat);
			}).AddTo(_structureEntity.Disposable);
			
			// The entity is registered only after the destroy handler is attached, and that
			// handler unregisters it.
			_entityStorage.RegisterEntityWithType(_structureEntity, typeof(SceneStructureEntity));

			var connectorModels = model.ConnectorModels;
			foreach(var connectorModel in connectorModels)
			{
				CreateConnector(connectorModel);
			}
			
			// This trigger fires last, once the view and the connectors exist.
			SMTriggerBroker.TriggerFire(new SMTrigger(SceneStructureEntity.LoopTriggerKey));
			
		}

		private void CreateConnector(ConnectorModel model)
		{
			// Cells run column by column, as the footprint mask lists them, so (x, y) is cell
			// x * height + y.
			var height = _modelStorage.GetItem<StructureSettingsModel>(_structureEntity.ModelId).Size.y;
			// With a height of 3, position (1, 2) picks cell 1 * 3 + 2 = 5.
			var structureCell = _structureEntity.OccupiedCells[model.PositionOnBuilding.x * height + model.PositionOnBuilding.y];
			
			var targetGridPos = structureCell.GridPos + model.Direction;
			
			// No connector is created when the neighbour cell would fall outside the field.
			if(targetGridPos.x < 0 || targetGridPos.x >= SceneLocationEntity.FieldSize.x || targetGridPos.y < 0 || targetGridPos.y >= SceneLocationEntity.FieldSize.y)
				return;

			var nextCell = _locationEntity.GetCellData(targetGridPos, true);
			var cells = new KeyValuePair<CellData, CellData>(structureCell, nextCell);
			// The connector gets the structure cell paired with the neighbour cell, plus the
			// model's in/out type.
			var connectionEntity = _instantiator.Instantiate<ConnectorEntity>(new object[] { cells, model.ConnectorInOutType });
			_entityStorage.RegisterEntity(connectionEntity);
			
			_structureEntity.Connectors.Add(connectionEntity);
		}

		private void DestroyConnector(ConnectorEntity connectorEntity)
		{
			_entityStorage.UnRegisterEntity(connectorEntity);
			_structureEntity.Connectors.Remove(connectorEntity);
		}
		
		public override void Exit()
		{
		}
	}
}
