/*
 * Runs a structure's processing timer while its state machine is in this state. Enter raises the
 * entity's load command, binds the two processing stats set by the load state and registers with
 * the TickableManager. Each Tick adds the frame time. When the current value reaches the target,
 * it is reset to zero and Process runs. Exit removes the handler and the tick registration.
 */
using EntityService;
using Game.Models;
using ModelService;
using StateMachineService;
using UnityEngine;
using Zenject;

namespace Game
{
	public class StructureLoopState : State, ITickable
	{
		private readonly TickableManager _tickableManager;
		private readonly IModelStorage _modelStorage;
		private readonly SceneStructureEntity _structureEntity;
		private Stat<float> _currentProcessingTime;
		private Stat<float> _targetProcessingTime;
		
		public StructureLoopState(
			SceneStructureEntity structureEntity,
			IModelStorage modelStorage,
			TickableManager tickableManager)
		{
			_structureEntity = structureEntity;
			_modelStorage = modelStorage;
			_tickableManager = tickableManager;
		}

		public override void Enter(params object[] args)
		{
			_structureEntity.OnLoadCommand.Execute(_structureEntity);
			var model = _modelStorage.GetItem<StructureSettingsModel>(_structureEntity.ModelId);
			_targetProcessingTime = _structureEntity.EntityStats.Get("ProcessingTime", 0f);
			_currentProcessingTime = _structureEntity.EntityStats.Get("ProcessingTime_current", 0f);
			
			_tickableManager.Add(this);

			_currentProcessingTime.OnValueChange += OnCurrentProcessChanged;
		}
		
		public void Tick()
		{
			_currentProcessingTime.Add(Time.deltaTime);
		}

		public override void Exit()
		{
			_currentProcessingTime.OnValueChange -= OnCurrentProcessChanged;
			_tickableManager.Remove(this);
		}

		private void OnCurrentProcessChanged(StatChangeData<float> changeData)
		{
			// With a target of 2 and 0.5 s frames, the fourth tick reaches 2 and the count starts
			// again.
			if(changeData.NewValue >= _targetProcessingTime.Value)
			{
				_currentProcessingTime.Set(0);
				Process();
			}
		}

		private void Process()
		{
			
		}
	}
}
