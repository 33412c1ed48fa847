/*
 * Registers the game's services in the Zenject container and then starts the application.
 * Storages, input, entity builders, time, inject protocols and progress are bound first, in one
 * synchronous pass. The UI service is then prepared, and a pool is set up for each UI view type,
 * one after another. Unit builders and their view pools come next. Creating AppLauncher at the end
 * starts the loading command queue, and every binding above exists by that point. The asset
 * provider used for the pools is resolved from the ProjectContext container, not from this scene's
 * container.
 */
using CommandService;
using Cysharp.Threading.Tasks;
using Game.QuestModule;
using Game.SaveLoadModule;
using Game.Structures.UI;
using Game.TimeManagement;
using Game.Tutorial;
using Game.Units;
using Game.UserData;
using Game.UI;
using Game.WorkShift;
using ModelService;
using Services;
using StateMachineService;
using UIService;
using InteractorService;
using Zenject;
using EntityService;
using GoogleSheetService;
using LocalizationService;
using UnityEngine;

namespace Game
{
    public class AppInstaller : MonoInstaller<AppInstaller>
    {
        /// <summary>
        /// Declared async void so it can await pool setup. Zenject does not wait for it, so
        /// anything after the first await runs once UIServiceInstaller.Prepare finishes, not during
        /// the normal install pass; every binding that needs no loaded asset comes before it.
        /// </summary>
        public override async void InstallBindings()
        {
            // NonLazy makes Zenject create these singletons when the container is set up, not on
            // their first resolve.
            Container.Bind<IModelStorage>().To<ModelStorage>().AsSingle().NonLazy();
            Container.Bind<InteractorTypeStorage>().AsSingle().NonLazy();
            Container.Bind<ICommandStorage>().To<CommandStorage>().AsSingle().NonLazy();
            // Left lazy, so FlagsManager is created the first time something asks for
            // IFlagsManager.
            Container.Bind<IFlagsManager>().To<FlagsManager>().AsSingle();
            GoogleSheetServiceInstaller.Install(Container);
            LocalizationInstaller.Install(Container);
            Container.Bind<IStateMachine>().To<StateMachine>().AsSingle().NonLazy();
            Container.Bind<EntityStorage>().AsSingle().NonLazy();
            Container.Bind<SettingsData>().AsSingle().NonLazy();
            
            // Input must be bound before anything that resolves InputSystem is created.
            PrepareInput();
            BindBuilders(Container);
            // BindInterfacesAndSelfTo lets one UnityTime instance be resolved by its own type or
            // by any interface it implements.
            Container.BindInterfacesAndSelfTo<UnityTime>().AsSingle();
            BindSupportContainers(Container);
            BindProgressService();
            // UIServiceInstaller.Install runs only after Prepare's task finishes, because Install
            // needs what Prepare loads.
            await UIServiceInstaller.Prepare();
            UIServiceInstaller.Install(Container);
            // Unit builders are bound only after every UI pool has finished setting up.
            await BindFactories(Container);

            BindUnitBuilders(Container);

            // The AppLauncher constructor builds and starts the command queue at once, so this
            // call must stay after every binding.
            Container.Instantiate<AppLauncher>();
        }

        private void BindProgressService()
        {
            Container.BindInterfacesAndSelfTo<ProgressService>().AsSingle();
        }

        /// <summary>
        /// Only these five PlayerInput actions are enabled here. The same InputSystem instance is
        /// bound, so every consumer shares these enabled actions.
        /// </summary>
        private void PrepareInput()
        {
            InputSystem inputSystem = new InputSystem();
            inputSystem.PlayerInput.MousePosition.Enable();
            inputSystem.PlayerInput.LeftMouseClick.Enable();
            inputSystem.PlayerInput.RightMouseClick.Enable();
            inputSystem.PlayerInput.LeftMouseHold.Enable();
            inputSystem.PlayerInput.LeftMouseRelease.Enable();
            Container.Bind<InputSystem>().FromInstance(inputSystem).AsSingle().NonLazy();
        }

        /// <summary>
        /// Each InitPool receives the scene container and the shared asset provider. The calls are
        /// awaited one at a time, so the pools are set up in the order listed.
        /// </summary>
        private async UniTask BindFactories(DiContainer container)
        {
            IAssetProvider assetProvider = ProjectContext.Instance.Container.Resolve<IAssetProvider>();
            await UIBottomMenuButtonView.InitPool(container, assetProvider);
            await UIBuildingCellView.InitPool(container, assetProvider);
            await UICategoryButton.InitPool(container, assetProvider);
            await StructureView.InitPool(container, assetProvider);
            await SelectorView.InitPool(container, assetProvider);
            await QuestButtonView.InitPool(container, assetProvider);
            await ResourceView.InitPool(container, assetProvider);
            await SelectorCellView.InitPool(container, assetProvider);
            await UIUrgentView.InitPool(container, assetProvider);
            await UIObjectSelector.InitPool(container, assetProvider);
            await UIUnitButton.InitPool(container, assetProvider);
            await ZoneHighlightCellView.InitPool(container, assetProvider);
            await QuestResourceView.InitPool(container, assetProvider);
            await UIWorldSpaceMarkerCellView.InitPool(container, assetProvider);
            await UIScheduleUnitInfo.InitPool(container, assetProvider);
            await UIScheduleCell.InitPool(container, assetProvider);
            await UIScheduleStructureInfo.InitPool(container, assetProvider);
        }

        /// <summary>
        /// All of these are lazy singletons: each builder is created on its first resolve and then
        /// shared.
        /// </summary>
        private static void BindBuilders(DiContainer container)
        {
            container.Bind<SceneEntityBuilder>().AsSingle();
            container.Bind<StructureBuilder>().AsSingle();
            container.Bind<TransportingStructureBuilder>().AsSingle();
            container.Bind<ModularStructureBuilder>().AsSingle();
            
            container.Bind<StorageConfigsManager>().AsSingle();
            container.Bind<StructureViewBuilder>().AsSingle();
            
            container.Bind<StorageModuleBuilder>().AsSingle();
            container.Bind<ProductionModuleBuilder>().AsSingle();
            container.Bind<StateModulesBuilder>().AsSingle();
            container.Bind<ConstructionModuleBuilder>().AsSingle();
            container.Bind<BusyModuleBuilder>().AsSingle();
            container.Bind<EmergencyModuleBuilder>().AsSingle();
            container.Bind<PortsBuilder>().AsSingle();
            container.Bind<TransportingResourcesBuilder>().AsSingle();
            container.Bind<ConveyorBeltBuilder>().AsSingle();
        }

        /// <summary>
        /// Unlike BindFactories, these InitPool calls are not awaited, so the install pass does not
        /// wait for the bear or robot pools.
        /// </summary>
        private static void BindUnitBuilders(DiContainer container)
        {
            var assetProvider = ProjectContext.Instance.Container.Resolve<IAssetProvider>();
            container.Bind<UnitViewFactoryManager>().AsSingle();
            container.Bind<UnitViewBuilder>().AsSingle();
            container.Bind<UnitBuilder>().AsSingle();

            BearView.InitPool(container, assetProvider);
            RobotView.InitPool(container, assetProvider);
        }

        /// <summary>
        /// AsTransient gives a fresh inject-protocol object on every resolve.
        /// </summary>
        private static void BindSupportContainers(DiContainer container)
        {
            container.Bind<ModularStructureBuilder.ModuleBuildersInjectProtocol>().AsTransient();
            container.Bind<StructureBuilder.StructureBuildInjectProtocol>().AsTransient();
            container.Bind<TransportingStructureBuilder.TransportingStructureBuilderInjectProtocol>().AsTransient();
            container.Bind<TutorialState.InjectProtocol>().AsTransient();
        }
    }
}
