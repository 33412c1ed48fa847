/*
 * Session gameplay entity that holds shared stats and the build mode command pairs, and owns the
 * gameplay state machine. Init subscribes handlers to the two Try commands, adds a temporal
 * CanHandleUIBuildModeFlag, and builds a machine with init, loop and clear states keyed by the
 * trigger constants, then enters the init state. A Try command sets the build_mode stat and fires
 * the matching Set command only while that flag exists, so callers must listen to the Set commands
 * for the outcome. Dispose needs Init to have run, because it drives the state machine.
 */
using System.Collections.Generic;
using UniRx;
using Zenject;
using Services;
using EntityService;
using StateMachineService;
using Game.Units;

namespace Game
{
    public class GameplayEntity : IInitializableEntity
    {
        public const string GameplayInitStateTrigger = "gameplay_init_state_trigger";
        public const string GameplayLoopStateTrigger = "gameplay_loop_state_trigger";
        public const string GameplayClearStateTrigger = "gameplay_clear_state_trigger";

        public const string BuildModeCategoryIndex = "gameplay_build_mode_category_index";
        public const string BuildModeCategoryIndexCache = "gameplay_build_mode_category_index_cash";
        public const string BuildModeCategoryId = "gameplay_build_mode_category_id";
        public const string Units = "gameplay_units";
        public const string Structures = "gameplay_structures";

        /// <summary>
        /// The id is a constant string, unlike ConnectorEntity's random GUID, so every
        /// GameplayEntity instance reports the same Guid.
        /// </summary>
        public string Guid => "GameplayEntity";
        public readonly EntityStats Stats;

        public readonly ReactiveCommand TrySetBuildModeCommand;
        public readonly ReactiveCommand SetBuildModeOnCommand;
        public readonly ReactiveCommand TrySetBuildModeOffCommand;
        public readonly ReactiveCommand SetBuildModeOffCommand;

        public readonly List<string> BuildCategories;

        public const string BuildModeKey = "build_mode";

        private readonly IFlagsManager _flags;

        private IStateMachine _stateMachine;
        private IInstantiator _instantiator;
        private CompositeDisposable _compositeDisposable = new CompositeDisposable();

        public GameplayEntity(IInstantiator instantiator, IFlagsManager flags)
        {
            Stats = new EntityStats();

            TrySetBuildModeCommand = new ReactiveCommand();
            SetBuildModeOnCommand = new ReactiveCommand();
            TrySetBuildModeOffCommand = new ReactiveCommand();
            SetBuildModeOffCommand = new ReactiveCommand();

            BuildCategories = new List<string>
            {
                "category_production", "category_logistics", "category_storage", "category_supplies",
                "category_service"
            };
            
            _instantiator = instantiator;
            // Units starts as an empty set so it exists before Init runs; Structures gets no value
            // here.
            Stats.Set(Units, new HashSet<UnitEntity>());
            _flags = flags;
        }

        public void Init()
        {
            TrySetBuildModeCommand.Subscribe(OnTrySetBuildOnMode);
            TrySetBuildModeOffCommand.Subscribe(OnTrySetBuildOffMode);

            // The handle returned for the temporal flag is kept in _compositeDisposable and is
            // disposed at the end of Dispose.
            _flags.AddTemporalFlag<CanHandleUIBuildModeFlag>().AddTo(_compositeDisposable);

            var broker = _instantiator.Instantiate<SMTriggerBroker>();
            _stateMachine = _instantiator.Instantiate<StateMachine>(new object[] { broker });

            _stateMachine.Add(_instantiator.Instantiate<GameplayInitState>()
                .AddTrigger(new SMTrigger(GameplayInitStateTrigger)));
            _stateMachine.Add(_instantiator.Instantiate<GameplayLoopState>()
                .AddTrigger(new SMTrigger(GameplayLoopStateTrigger)));
            _stateMachine.Add(_instantiator.Instantiate<GameplayClearState>()
                .AddTrigger(new SMTrigger(GameplayClearStateTrigger)));

            // The init state loads session data and then fires GameplayLoopStateTrigger, which
            // moves this machine to GameplayLoopState.
            _stateMachine.Change<GameplayInitState>();
        }

        private void OnTrySetBuildOnMode(Unit unit)
        {
            // Without the flag, the request is dropped silently: neither the stat nor
            // SetBuildModeOnCommand changes.
            if (_flags.HasFlag<CanHandleUIBuildModeFlag>() == false)
                return;
            Stats.Set(BuildModeKey, true);

            SetBuildModeOnCommand.Execute();
        }
        
        private void OnTrySetBuildOffMode(Unit unit)
        {
            // Same guard as the on path, so a turn-off request is also ignored while the flag is
            // absent.
            if (_flags.HasFlag<CanHandleUIBuildModeFlag>() == false)
                return;
            Stats.Set(BuildModeKey, false);

            SetBuildModeOffCommand.Execute();
        }

        public void Dispose()
        {
            TrySetBuildModeCommand.Dispose();
            
            SetBuildModeOnCommand.Dispose();
            
            TrySetBuildModeOffCommand.Dispose();

            SetBuildModeOffCommand.Dispose();

            // Switching to the clear state before Clear lets GameplayClearState.Enter save
            // progress while the states are still registered. _stateMachine is null if Init never
            // ran, which makes this line throw.
            _stateMachine.Change<GameplayClearState>();
            _stateMachine.Clear();
            _compositeDisposable?.Dispose();
        }
    }
}
