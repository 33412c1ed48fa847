/*
 * Drives a structure while it is being built. Assigning a structure pulls its construction module,
 * and each Update hands the structure to CreateStructureCommand once the module's remaining time
 * is zero or below. Enter ties a start sound to the module's start signal, sets the structure's
 * state to Constructing and broadcasts that change; Exit ends the subscription, plays the end
 * sound and broadcasts Active. AssignStructure has to run before Enter or Update, because both
 * read the fields it sets.
 */
using CommandService;
using EntityService;
using Game.Systems;
using Game.UserData;
using UniRx;

namespace Game.ModularStructureStates
{
    public class ConstructingState : IModularStructureState
    {
        private readonly ICommandStorage _commandStorage;
        private readonly SettingsData _settingsData;
        private ConstructionModule _constructionModule;
        private StatesModule _statesModule;
        private ModularStructure _structure;
        private readonly CompositeDisposable _compositeDisposable = new ();

        public ConstructingState(ICommandStorage commandStorage, SettingsData settingsData)
        {
            _commandStorage = commandStorage;
            _settingsData = settingsData;
        }

        public void AssignStructure(ModularStructure structure)
        {
            _constructionModule = structure.Modules[StructureModuleType.Construction] as ConstructionModule;
            _statesModule = structure.Modules[StructureModuleType.Controller] as StatesModule;
            _structure = structure;
        }
        
        public void Update(float deltaTime)
        {
            // This check runs on every Update while this state stays current, so the command is
            // called on each frame where TimeLeft is at or below zero.
            if (_constructionModule.TimeLeft <= 0f)
            {
                _commandStorage.Get<CreateStructureCommand>().MakeBuildingConstructed(_structure, true);
            }
        }

        public void Enter()
        {
            _constructionModule.StartConstruction.Subscribe(unit =>
            {
                // Sounds need the structure's view for its audio source; a structure without a
                // view stays silent.
                if (_structure.StructureView != null)
                    _settingsData.PlaySFX(_structure.StructureView.AudioSource, "structure_building_start");
            }).AddTo(_compositeDisposable);
            
            // SetValueAndForceNotify notifies subscribers even when the state already was
            // Constructing.
            _structure.StructureState.SetValueAndForceNotify(ModularStructureStateId.Constructing);
            
            MessageBroker.Default.Publish(new StructureStateChangedMessage()
            {
                StructureStateId = ModularStructureStateId.Constructing,
                StructureEntity = _structure
            });
        }

        public void Exit()
        {
            // Clear disposes the start-sound subscription but keeps the composite usable, so a
            // later Enter can subscribe again.
            _compositeDisposable.Clear();
            if (_structure.StructureView != null)
                _settingsData.PlaySFX(_structure.StructureView.AudioSource, "structure_building_end");
            
            MessageBroker.Default.Publish(new StructureStateChangedMessage()
            {
                StructureStateId = ModularStructureStateId.Active,
                StructureEntity = _structure
            });
        }

        public void Dispose()
        {
        }
    }
}
