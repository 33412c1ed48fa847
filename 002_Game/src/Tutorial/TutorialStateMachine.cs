/*
 * Runs the tutorial as a linear sequence of stages. Each TutorialStage value is mapped to one
 * state instance created through Zenject, and Next and Back move the stage number by one and
 * switch to that state. After every switch the new state's CameraLockRequired is pushed into a
 * reactive property whose handler adds or releases a temporary BlockCameraControlsFlag.
 * PrepareTutorialData fills Stats with building and quest keys, localized character texts and
 * sprites that the states read. Dispose drops to the disabled state and releases the camera flag.
 */
using System;
using System.Collections.Generic;
using LocalizationService;
using Services;
using StateMachineService;
using UniRx;
using Zenject;

namespace Game.Tutorial
{
    public class TutorialStateMachine : StateMachine, IDisposable
    {
        /// <summary>
        /// Next and Back do arithmetic on the byte value, so the numeric order is the tutorial
        /// order and stages must stay consecutive from Disabled to End.
        /// </summary>
        public enum TutorialStage : byte
        {
            Disabled = 0,
            Init = 1,
            BuildingButtonSelection = 2,
            BuildingPlacing = 3,
            ConveyorBuilding = 4,
            QuestAccept = 5,
            WorkshiftTutorial = 6,
            BuildSecondInstallationTutorial = 7,
            TechCardControlsTutorial = 8,
            RepairTutorial = 9,
            TechCardBalanceTutorial = 10,
            PreFinalTutorial = 11,
            WaitForQuestCompletion = 12,
            End = 13,
        }

        /// <summary>
        /// Shared by every state through TutorialState.Stats; states both read the prepared keys
        /// and use it to pass values between stages.
        /// </summary>
        public EntityService.EntityStats Stats { get; private set; }

        /// <summary>
        /// Stage to action that calls Change&lt;T&gt;() for the state registered for it; filled
        /// once in the constructor.
        /// </summary>
        private readonly Dictionary<TutorialStage, Action> _stateSwitchActions;

        private readonly IFlagsManager _flags;
        private readonly ILocalization _localization;
        private readonly ISpriteAssetManager _spriteManager;

        private CompositeDisposable _compositeDisposable;
        /// <summary>
        /// Handle of the temporary flag; non-null exactly while camera controls are blocked, and
        /// disposing it is how the block is released here.
        /// </summary>
        private IDisposable _cameraBlockFlag;
        private BoolReactiveProperty _cameraLockRequiredProperty;

        /// <summary>
        /// The constructor registers states but enters none; the first Next moves from Disabled to
        /// Init.
        /// </summary>
        private TutorialStage _currentStage = TutorialStage.Disabled;

        public TutorialStateMachine(
            IInstantiator instantiator, 
            TickableManager tickableManager, 
            SMTriggerBroker smTriggerBroker,
            IFlagsManager flags,
            ILocalization localization,
            ISpriteAssetManager spriteManager)
            : base(instantiator, tickableManager, smTriggerBroker)
        {
            _flags = flags;
            _spriteManager = spriteManager;
            _localization = localization;

            _stateSwitchActions = new Dictionary<TutorialStage, Action>();
            _compositeDisposable = new CompositeDisposable();
            _cameraLockRequiredProperty = new BoolReactiveProperty(false).AddTo(_compositeDisposable);

            // Creates Stats before any state is instantiated.
            PrepareTutorialData();

            // Each state is instantiated with this machine as an extra argument for its
            // TutorialStateMachine parameter; Dictionary.Add throws if a stage is registered
            // twice.
            void AddState<T>(TutorialStage stage) where T : IState
            {
                var state = instantiator.Instantiate<T>(new object[] { this });
                Add(state);
                _stateSwitchActions.Add(stage, () => Change<T>());
            }

            AddState<TutorialDisabledState>(TutorialStage.Disabled);
            AddState<TutorialInitState>(TutorialStage.Init);
            AddState<SelectBuildingToConstructTutorialState>(TutorialStage.BuildingButtonSelection);
            AddState<ConstructBuildingInDefinedPlaceTutorial>(TutorialStage.BuildingPlacing);
            AddState<ConveyorBuildTutorialState>(TutorialStage.ConveyorBuilding);
            AddState<QuestAcceptTutorialState>(TutorialStage.QuestAccept);
            AddState<WorkShiftTutorialState>(TutorialStage.WorkshiftTutorial);
            AddState<BuildSecondInstallationTutorialState>(TutorialStage.BuildSecondInstallationTutorial);
            AddState<TechCardControlTutorialState>(TutorialStage.TechCardControlsTutorial);
            AddState<RepairTutorialState>(TutorialStage.RepairTutorial);
            AddState<TechCardBalanceTutorialState>(TutorialStage.TechCardBalanceTutorial);
            AddState<TutorialPreFinalState>(TutorialStage.PreFinalTutorial);
            AddState<WaitForQuestCompletionState>(TutorialStage.WaitForQuestCompletion);
            AddState<FinalTutorialState>(TutorialStage.End);

            // A BoolReactiveProperty emits its current value on subscribing, so the handler runs
            // once with false here, which does nothing because no flag exists yet.
            _cameraLockRequiredProperty
                .Subscribe(OnCameraBlockFlagRequired)
                .AddTo(_compositeDisposable);
        }

        /// <summary>
        /// End wraps to Disabled; otherwise the stage goes up by one, e.g. QuestAccept (5) becomes
        /// WorkshiftTutorial (6), whose CameraLockRequired is true, so the camera flag is added.
        /// </summary>
        public void Next()
        {
            if (_currentStage == TutorialStage.End)
                _currentStage = TutorialStage.Disabled;
            else
                _currentStage = (TutorialStage)(byte)((byte)_currentStage + 1);
            
            // All values 0 to 13 are registered, so the fallback is reached only for a stage
            // without a state, or after Dispose has cleared the map.
            if (_stateSwitchActions.TryGetValue(_currentStage, out var action))
                action();
            else
            {
                _currentStage = TutorialStage.Disabled;
                Change<TutorialDisabledState>();
            }

            // ReactiveProperty notifies only when the value changes, so consecutive stages that
            // both lock the camera keep the same flag handle.
            _cameraLockRequiredProperty.Value = Current is TutorialState tutorialState && tutorialState.CameraLockRequired;
        }

        /// <summary>
        /// Returns at Disabled so the byte never drops below 0 and wraps to 255; e.g. Init (1) goes
        /// back to Disabled (0).
        /// </summary>
        public void Back()
        {
            if (_currentStage == TutorialStage.Disabled)
                return;
            
            _currentStage = (TutorialStage)(byte)((byte)_currentStage - 1);
            
            if (_stateSwitchActions.TryGetValue(_currentStage, out var action))
                action();
            else
            {
                _currentStage = TutorialStage.Disabled;
                Change<TutorialDisabledState>();
            }

            _cameraLockRequiredProperty.Value = Current is TutorialState tutorialState && tutorialState.CameraLockRequired;
        }

        /// <summary>
        /// Calls the camera handler directly with false because the property is disposed next and
        /// would no longer deliver the change.
        /// </summary>
        public void Dispose()
        {
            if (_currentStage != TutorialStage.Disabled)
                Change<TutorialDisabledState>();
            
            _stateSwitchActions.Clear();
            OnCameraBlockFlagRequired(false);
            _cameraLockRequiredProperty.Dispose();
        }

        // toggles camera block flag, because it should be applied even on states that are changed by external commands
        private void OnCameraBlockFlagRequired(bool isRequired)
        {
            // The null checks make repeated true or repeated false calls harmless, so at most one
            // flag is held.
            if (isRequired)
            {
                if (_cameraBlockFlag == null)
                    _cameraBlockFlag = _flags.AddTemporalFlag<BlockCameraControlsFlag>();
            }
            else
            {
                if (_cameraBlockFlag != null)
                {
                    _cameraBlockFlag.Dispose();
                    _cameraBlockFlag = null;
                }
            }
        }

        /// <summary>
        /// Localized character entries hold a name and a description separated by ';', e.g.
        /// "Name;Role" gives "Name" and "Role"; an entry without ';' makes index 1 throw.
        /// </summary>
        private void PrepareTutorialData()
        {
            Stats = new EntityService.EntityStats();

            // Watch game configs for what building we building for tutorial
            Stats.Set("connecting_tutorial_building", "limestone_storage");
            Stats.Set("construct_tutorial_building", "limestone_crusher");

            Stats.Set("tutorial_quest_key", "produce_soda_tutorial_quest");
            var charactersInfo = _localization.Get("accept_quest_tutorial_character_name");
            var characterInfoParts = charactersInfo.Split(';');
            Stats.Set("tutorial_quest_npc_name", characterInfoParts[0]);
            Stats.Set("tutorial_quest_npc_description", characterInfoParts[1]);
            Stats.Set("tutorial_questor_sprite", _spriteManager.GetSprite("npc_image_1", false));

            charactersInfo = _localization.Get("tutorial_instructor_name");
            characterInfoParts = charactersInfo.Split(';');
            Stats.Set("tutorial_instructor_name", characterInfoParts[0]);
            Stats.Set("tutorial_instructor_description", characterInfoParts[1]);
            Stats.Set("tutorial_instructor_sprite", _spriteManager.GetSprite("tutorial_character", false));

            Stats.Set("tech_card_parameter_value", 0.75f);
            Stats.Set("second_tutorial_building_id", "limestone_burner");

        }
    }
}
