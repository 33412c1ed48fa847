/*
 * Runs the gameplay loop once session data exists. It loads and registers the pathfinding object
 * and the idle room, then registers the time, urgent work and NPC entities. It applies the loaded
 * progress, adds the work shift entity and starts the shift, UI, time and schedule systems.
 * Finally it refreshes the pathfinding map and starts the HUD, build menu, construction and
 * demolish interactors. Unless SkipTutorialFlag is set, it also starts a tutorial state machine.
 * Exit unregisters the pathfinding and idle room entities and disposes and unregisters the
 * schedule system.
 */
using UniRx;
using Game.Systems;
using Game.TimeManagement;
using StateMachineService;
using Game.IdleRoom;
using Game.Tutorial;
using Game.Navigation;
using Services;
using Zenject;
using CommandService;
using EntityService;
using Game.NpcModule;
using Game.WorkShift;
using System.Threading.Tasks;
using UnityEngine;

namespace Game
{
    public class GameplayLoopState : State
    {
        private readonly IInstantiator _instantiator;
        private readonly IFlagsManager _flags;
        private readonly EntityStorage _entityStorage;
        private readonly ICommandStorage _commandStorage;
        private readonly IAssetProvider _assetProvider;

        private GameTimeSystem _gameTimeSystem;

        private CreateAndRegisterEntityCommand _registerEntityCommand;

        public GameplayLoopState(
            IInstantiator instantiator,
            EntityStorage entityStorage,
            IFlagsManager flags,
            ICommandStorage commandStorage,
            IAssetProvider assetProvider)
        {
            _instantiator = instantiator;
            _entityStorage = entityStorage;
            _flags = flags;
            _commandStorage = commandStorage;
            _assetProvider = assetProvider;
        }

        /// <summary>
        /// async void: the state machine regains control at the first await, and the rest of Enter
        /// runs after the pathfinding prefab has loaded.
        /// </summary>
        public override async void Enter(params object[] args)
        {

            await RegisterAstar();
            RegisterIdleRoom();

            _registerEntityCommand = _commandStorage.Get<CreateAndRegisterEntityCommand>();
            
            AddSessionEntity<GameTimeEntity>();
            AddSessionEntity<UrgentWorkEntity>();
            AddSessionEntity<NpcEntity>();
            // The progress's units are built before the work shift splits them into shifts.
            _commandStorage.Get<SaveLoadModule.SetLoadedProgressCommand>().Execute();
            AddSessionEntity<WorkShiftEntity>();
            LaunchSystem<WorkShiftSystem>();
            LaunchSystem<UrgentWorkUIController>();
            LaunchSystem<GameTimeSystem>();
            LaunchSystem<ScheduleSystem>();

            // The map is updated after the systems start and uses the AStarEntity that
            // RegisterAstar put into storage.
            _entityStorage.GetSingleByType<AStarEntity>().UpdateMap();

            AddInteractor<UIGameHudInteractor>().Init();
            AddInteractor<UIBuildMenuInteractor>().Init();
            AddInteractor<BuildingConstructionInteractor>().Init();
            AddInteractor<DemolishInteractor>().Init();

            // The tutorial machine is tied to CompositeDisposable, so it is disposed with the
            // state's other resources.
            if (_flags.HasFlag<SkipTutorialFlag>() == false)
            {
                var broker = _instantiator.Instantiate<SMTriggerBroker>();
                var tutorial = _instantiator.Instantiate<TutorialStateMachine>(new object[] { broker });
                tutorial.Next();
                tutorial.AddTo(CompositeDisposable);
            }
        }

        public override void Exit()
        {
            var astarEntity = _entityStorage.GetSingleByType<AStarEntity>();
            _entityStorage.UnRegisterEntity(astarEntity);

            var idleRoomEntity = _entityStorage.GetSingleByType<IdleRoomEntity>();
            _entityStorage.UnRegisterEntity(idleRoomEntity);

            // ScheduleSystem can be found by type because LaunchSystem registers any system that
            // is an IEntity.
            var scheduleSystem = _entityStorage.GetSingleByType<ScheduleSystem>();
            scheduleSystem.Dispose();
            _entityStorage.UnRegisterEntity(scheduleSystem);
        }

        private IEntity AddSessionEntity<T>() where T : IEntity => _registerEntityCommand.AddSessionEntity<T>(CompositeDisposable);

        private void LaunchSystem<T>() where T : SystemBase
        {
            T system = _instantiator.Instantiate<T>();
            system.Init();

            // Only systems that are also entities are registered, which lets Exit look them up
            // later.
            if (system is IEntity entity)
                _entityStorage.RegisterEntity(entity);

            system.AddTo(CompositeDisposable);
        }

        private async Task RegisterAstar()
        {
            // The prefab is expected to carry an AStarEntity component; if it does not,
            // GetComponent returns null and null is registered.
            var prefab = await _assetProvider.Load<GameObject>("AStarPathfinding");
            var pathfindingGO = UnityEngine.Object.Instantiate(prefab);
            var astarEntity = pathfindingGO.GetComponent<AStarEntity>();
            _entityStorage.RegisterEntity(astarEntity);
        }

        private void RegisterIdleRoom()
        {
            var idleRoomEntity = _instantiator.Instantiate<IdleRoomEntity>();
            // FindWithTag returns null when no object has the IdleRoom tag, and the GetComponent
            // call then throws.
            var view = GameObject.FindWithTag("IdleRoom").GetComponent<IdleRoomView>();
            idleRoomEntity.Init(view.Center, view.ExitPosition.position, view.ChiefPosition);

            _entityStorage.RegisterEntity(idleRoomEntity);
        }
    }
}
