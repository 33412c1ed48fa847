/*
 * A state marked obsolete that sets up a smaller gameplay session by hand rather than through
 * CreateAndRegisterEntityCommand. On entry it creates and registers the gameplay entity, a default
 * StructureSettingsModel, and the scene location, camera and construction selection entities. It
 * then starts the HUD, build menu and construction interactors. Exit unregisters and disposes the
 * four entities it created, so Enter must have run first.
 */
using ModelService;
using Zenject;
using StateMachineService;
using EntityService;
using Game.Models;

namespace Game
{
    [System.Obsolete]
    public class GamePlayState : State
    {
        private readonly IModelStorage _modelStorage;
        private readonly IInstantiator _instantiator;
        private readonly EntityStorage _entityStorage;
        
        private CameraEntity _cameraEntity;
        private SceneLocationEntity _sceneLocationEntity;
        private IConstructionSelectionEntity _selectionEntity;
        private GameplayEntity _gameplayEntity;

        public GamePlayState(IModelStorage modelStorage, IInstantiator instantiator,
            EntityStorage entityStorage)
        {
            _modelStorage = modelStorage;
            _instantiator = instantiator;
            _entityStorage = entityStorage;
        }

        public override void Enter(params object[] args)
        {
            _gameplayEntity = _instantiator.Instantiate<GameplayEntity>();
            _entityStorage.RegisterEntity(_gameplayEntity);
            _modelStorage.TryRegister(typeof(StructureSettingsModel), new StructureSettingsModel("default"));

            // Scene location and camera are initialized before registration, so storage only
            // receives entities whose Init has already run.
            _sceneLocationEntity = _instantiator.Instantiate<SceneLocationEntity>();
            _sceneLocationEntity.Init();
            _entityStorage.RegisterEntity(_sceneLocationEntity);

            _cameraEntity = _instantiator.Instantiate<CameraEntity>();
            _cameraEntity.Init();
            _entityStorage.RegisterEntity(_cameraEntity);

            _selectionEntity = _instantiator.Instantiate<IConstructionSelectionEntity>();
            _entityStorage.RegisterEntity(_selectionEntity);
            
            AddInteractor<UIGameHudInteractor>().Init();
            AddInteractor<UIBuildMenuInteractor>().Init();
            AddInteractor<BuildingConstructionInteractor>().Init();
        }

        public override void Exit()
        {
            _entityStorage.UnRegisterEntity(_sceneLocationEntity);
            _sceneLocationEntity.Dispose();

            // The interface field is cast to IDisposable for disposal; the cast throws
            // InvalidCastException if the bound implementation does not implement it.
            _entityStorage.UnRegisterEntity(_selectionEntity);            
            ((System.IDisposable)_selectionEntity).Dispose();

            _entityStorage.UnRegisterEntity(_cameraEntity);
            _cameraEntity.Dispose();

            _entityStorage.UnRegisterEntity(_gameplayEntity);
            _gameplayEntity.Dispose();
        }
    }
}
