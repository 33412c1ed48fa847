/*
 * Builds the per-session world. On entry it registers the session entities and entity lists
 * through CreateAndRegisterEntityCommand, tying each one to this state's CompositeDisposable, and
 * then starts the simulation systems in a fixed order. When the lock map is used, it also erects
 * the start buildings, grants starting resources, marks structure zones and starts
 * HighlightsInteractor. After a one-second delay it fades out the fader window and hides it. Exit
 * calls the base Clear.
 */
using System.Threading.Tasks;
using CommandService;
using EntityService;
using Game.Systems;
using StateMachineService;
using Game.UI.UIFader;
using UIService;
using UniRx;
using Zenject;

namespace Game
{
    public class GameplayEntityLoopState : State
    {
        public const string GameplayEntityLoopTrigger = "gameplay_entity_loop_trigger";
        
        private readonly IInstantiator _instantiator;
        private readonly ICommandStorage _commandStorage;
        private readonly IUIService _uiService;

        private readonly EntityStorage _entityStorage;
        private CreateAndRegisterEntityCommand _registerEntityCommand;
        public GameplayEntityLoopState(IInstantiator instantiator, 
            EntityStorage entityStorage,
            ICommandStorage commandStorage,
            IUIService uiService)
        {
            _instantiator = instantiator;
            _entityStorage = entityStorage;
            _commandStorage = commandStorage;
            _uiService = uiService;
        }

        /// <summary>
        /// Because Enter is async void, it returns to the state machine at the first await, and
        /// exceptions after that point do not reach the caller.
        /// </summary>
        public override async void Enter(params object[] args)
        {           
            _registerEntityCommand = _commandStorage.Get<CreateAndRegisterEntityCommand>();

            // One switch gates both the lock map entity and the whole start-building sequence, so
            // the two are always on or off together.
            bool useLockMap = true;
            
            AddSessionEntity<GameplayEntity>();

            AddSessionEntity<SceneLocationEntity>();
            AddSessionEntity<CameraEntity>();
            // The second type argument pairs the concrete entity with the interface it is
            // registered under.
            AddSessionEntity<ConstructionSelectionEntity, IConstructionSelectionEntity>();
            AddSessionEntity<SelectedCategoryEntity, IBuildingCategorySelectionEntity>();
            AddSessionEntity<ColliderTableEntity>();
            AddSessionEntity<QuestModule.QuestSystemEntity>();
            AddSessionEntity<ConstructionBindsListEntity>();

            if (useLockMap)
                AddSessionEntity<StructuresLockMapEntity>();

            // All lists and the connectors map are registered before LaunchSystems, so each system
            // starts after every list exists.
            PrepareEntityLists();

            AddSessionEntity<ConnectorsMapEntity>();

            LaunchSystems();

            if (useLockMap)
            {
                // Awaited so the start buildings exist before resources are granted and structure
                // zones are marked.
                await _commandStorage.Execute("ErectStartBuildingsCommand");
                // Each line fetches ApplyRewardCommand again and adds 10000 of one resource id, so
                // three ids receive 10000 each.
                _commandStorage.Get<ApplyRewardCommand>().AddResources("Limestone", 10000);
                _commandStorage.Get<ApplyRewardCommand>().AddResources("sodium_chloride", 10000);
                _commandStorage.Get<ApplyRewardCommand>().AddResources("ammonia", 10000);
                await _commandStorage.Execute("MarkStructureZonesCommand");

                AddInteractor<HighlightsInteractor>().Init();
            }

            // Waits 1000 ms after setup before the fader starts fading out.
            await Task.Delay(1000);
            
            var window = _uiService.Get<UIFaderWindow>();
            // The window is hidden only from the fade-out completion callback, so it stays shown
            // while the fade plays.
            window.FadeOut(() =>
            {
                _uiService.Hide<UIFaderWindow>();
            });
        }

        public override void Exit()
        {
            Clear();
        }
        
        private IEntity AddSessionEntity<T>() where T : IEntity => _registerEntityCommand.AddSessionEntity<T>(CompositeDisposable);

        private void AddSessionEntity<T, RegistrationT>() where T : IEntity => _registerEntityCommand.AddSessionEntity<T, RegistrationT>(CompositeDisposable);
        

        private void PrepareEntityLists()
        {
            AddSessionEntity<EntitiesList<SceneEntity>>();
            AddSessionEntity<EntitiesList<StructureEntity>>();
            AddSessionEntity<EntitiesList<TransportingStructure>>();
            AddSessionEntity<EntitiesList<ModularStructure>>();
            AddSessionEntity<ConnectionsListEntity>();
            AddSessionEntity<EntitiesList<TransportationChain>>();
            AddSessionEntity<EntitiesList<ITrackingStorage>>();
            AddSessionEntity<EntitiesList<ConveyorBeltEntity>>();
            AddSessionEntity<EntitiesList<IStructureTickReceiver>>();
            AddSessionEntity<EntitiesList<ITransportationTickReceiver>>();
        }

        private void LaunchSystems()
        {
            LaunchSystem<CellDefineSystem>();

            LaunchSystem<ConveyorBendSystem>();
            LaunchSystem<PortConnectionSystem>();

            LaunchSystem<TransportationChainAssembleSystem>();

            LaunchSystem<ResourcesTransportationSystem>();
            LaunchSystem<StructureStatesUpdateSystem>();
            LaunchSystem<ResourcesCountUpdateSystem>();
        }

        /// <summary>
        /// Systems are initialized and then tied to CompositeDisposable. Unlike GameplayLoopState's
        /// version, this one does not register systems in EntityStorage.
        /// </summary>
        private void LaunchSystem<T>() where T : SystemBase
        {
            T system = _instantiator.Instantiate<T>();
            system.Init();
            system.AddTo(CompositeDisposable);
        }
    }
}
