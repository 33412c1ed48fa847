/*
 * Frames the camera on the fixed placement spot of a configured structure and shows a localized
 * prompt that names it. The step advances once that structure joins the transporting-structure
 * list and its production module reports that it is processing. OnEnter sets up the view and
 * subscribes. OnBuildingConstructedAndConnected latches onto the first matching structure, stores
 * it in Stats under "second_tutorial_building_link" and watches its processing property.
 * OnBuildingProcessingValueChanged calls MoveNext when a true value arrives, and every
 * subscription is tied to the state's CompositeDisposable.
 */
using UniRx;
using UnityEngine;
using Zenject;

namespace Game.Tutorial
{
    public class BuildSecondInstallationTutorialState : TutorialState
    {
        private readonly ModelService.IModelStorage _modelStorage;
        private readonly CommandService.ICommandStorage _commandStorage;
        /// <summary>
        /// Read once in the constructor from Stats, so the target building id stays fixed for the
        /// life of this state instance.
        /// </summary>
        private readonly string RequiredStructureId;

        public override bool CameraLockRequired => false;

        /// <summary>
        /// Latch so only the first matching structure gets tracked; both flags are reset on every
        /// OnEnter.
        /// </summary>
        private bool _isBuildingConstructed = false;
        private bool _isBuildingProcessing = false;

        public BuildSecondInstallationTutorialState(InjectProtocol injectProtocol,
            TutorialStateMachine stateMachine,
            ModelService.IModelStorage modelStorage, CommandService.ICommandStorage commandStorage) : base(injectProtocol, stateMachine)
        {
            RequiredStructureId = Stats.Get<string>("second_tutorial_building_id").Value;
            _modelStorage = modelStorage;
            _commandStorage = commandStorage;
        }

        protected override void OnEnter()
        {
            CameraEntity camera = EntityStorage.GetSingleByType<CameraEntity>();
            StructureLockMapModel structureLockMapModel = _modelStorage.GetItem<StructureLockMapModel>(RequiredStructureId);
            DefineGridCoordinatesCommand defineGridCoordinatesCommand = _commandStorage.Get<DefineGridCoordinatesCommand>();
            // Only the first fixed position is used for framing the camera.
            FixedStructurePosition fixedPosition = structureLockMapModel.FixedPositions[0];
            SceneLocationEntity sceneLocationEntity = EntityStorage.GetSingleByType<SceneLocationEntity>();
            
            camera.SetLookPosition(defineGridCoordinatesCommand.CalculateStructureViewCenter(RequiredStructureId,
                fixedPosition.Orientation, sceneLocationEntity, fixedPosition.GridPos));
            camera.SetZoom(1.0f);

            string stepText = Localization.Get("tutorial_build_second_installation");
            // Puts the localized building name into the "{installation_name}" placeholder of the
            // step text.
            stepText = stepText.Replace("{installation_name}", Localization.Get(LocalizationKeys.ToBuildingName(RequiredStructureId)));
            ShowStep(new TutorialStepInteractor.DisplayProtocol
            {
                CharacterInfo = GetTutorialCharacterInfo(),
                Text = stepText,
                ContinueAction = StopAdviceInteractor,
                HighlightZone = GetRestrictionZoneRect("game_view_only")
            });

            // Cleared before subscribing, so a re-entered state starts with no structure tracked.
            _isBuildingConstructed = false;
            _isBuildingProcessing = false;
            
            EntityStorage.GetSingleByType<EntitiesList<TransportingStructure>>().OnElementAdded
                .Subscribe(OnBuildingConstructedAndConnected)
                .AddTo(CompositeDisposable);
        }

        private void OnBuildingConstructedAndConnected(StructureEntity structure)
        {
            if (_isBuildingConstructed)
                return;

            // Structures of any other model are ignored, and the latch stays open for a later
            // match.
            if (structure.ModelId != RequiredStructureId)
                return;

            _isBuildingConstructed = true;
            // The matching structure is treated as a ModularStructure, and its production module
            // is looked up by module type.
            ModularStructure modularStructure = structure as ModularStructure;
            modularStructure.TryGetModule(StructureModuleType.Production, out ProductionModule productionModule);
            
            Stats.Set("second_tutorial_building_link", modularStructure);

            // Every value pushed by the processing property goes to
            // OnBuildingProcessingValueChanged.
            productionModule.IsProcessingProperty
                .Subscribe(OnBuildingProcessingValueChanged)
                .AddTo(CompositeDisposable);
        }

        private void OnBuildingProcessingValueChanged(bool x)
        {
            _isBuildingProcessing = x;
            
            // Any true value advances the state machine; false values only update the field.
            if (_isBuildingProcessing)
                MoveNext();
        }
    }
}
