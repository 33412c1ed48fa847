/*
 * Builds per-unit state machines and stores each one on the unit's stats. A command creates a
 * trigger broker and a state machine, then registers state objects. Each state is made for that
 * one unit and is tagged with an SMTrigger whose key is one of the UnitEntity state constants. The
 * states fire these same keys to move from one state to another, so a key registered here must
 * match the key a state fires. The MonoBehaviour receives the entity and command storages through
 * injection and can raycast from the mouse position into the scene.
 */
using CommandService;
using EntityService;
using UnityEngine;
using Zenject;

namespace Game.Units
{
    /// <summary>
    /// Gives a bear the full set of eight unit states: move, idle, busy, start shift, end shift,
    /// dispose, disable and briefing.
    /// </summary>
    public class SetBearStateMachineCommand : Command
    {
        public readonly IInstantiator _instantiator;

        public override string Id => "SetBearStateMachineCommand";

        public SetBearStateMachineCommand(IInstantiator instantiator)
        {
            _instantiator = instantiator;
        }

        public void Execute(UnitEntity unitEntity)
        {
            // Zenject's Instantiate fills the constructor's extra arguments from the array by
            // type, so the broker goes to the state machine and the unit goes to each state. The
            // container resolves the remaining parameters.
            var trigger = _instantiator.Instantiate<StateMachineService.SMTriggerBroker>();
            var stateMachine = _instantiator.Instantiate<StateMachineService.StateMachine>(new[] { trigger });

            stateMachine.Add(_instantiator.Instantiate<States.UnitMoveState>(new[] { unitEntity })
                .AddTrigger(new StateMachineService.SMTrigger(UnitEntity.UnitMoveState)));
            stateMachine.Add(_instantiator.Instantiate<States.UnitIdleState>(new[] { unitEntity })
                .AddTrigger(new StateMachineService.SMTrigger(UnitEntity.UnitIdleState)));
            stateMachine.Add(_instantiator.Instantiate<States.UnitBusyState>(new[] { unitEntity })
                .AddTrigger(new StateMachineService.SMTrigger(UnitEntity.UnitBusyState)));
            stateMachine.Add(_instantiator.Instantiate<States.UnitStartShiftState>(new[] { unitEntity })
                .AddTrigger(new StateMachineService.SMTrigger(UnitEntity.UnitStartShiftState)));
            stateMachine.Add(_instantiator.Instantiate<States.UnitEndShiftState>(new[] { unitEntity })
                .AddTrigger(new StateMachineService.SMTrigger(UnitEntity.UnitEndShiftState)));
            stateMachine.Add(_instantiator.Instantiate<States.UnitDisposeState>(new[] { unitEntity })
                .AddTrigger(new StateMachineService.SMTrigger(UnitEntity.UnitDisposeState)));
            stateMachine.Add(_instantiator.Instantiate<States.UnitDisableState>(new[] { unitEntity })
                .AddTrigger(new StateMachineService.SMTrigger(UnitEntity.UnitDisableState)));
            stateMachine.Add(_instantiator.Instantiate<States.UnitBriefingState>(new[] { unitEntity })
                .AddTrigger(new StateMachineService.SMTrigger(UnitEntity.UnitBriefingState)));

            // The literal matches UnitEntity.SMkey. The machine is stored before Change runs, so
            // it is already on the unit's stats when the idle state is entered.
            unitEntity.Stats.Set("unit_sm_key", stateMachine);
            // Bears start idle: they play the idle animation, set IsIdle and show the idle sprite
            // permanently.
            stateMachine.Change<States.UnitIdleState>();
        }
    }

    /// <summary>
    /// Registers only the move and idle states and makes no Change call, so no state is entered
    /// here.
    /// </summary>
    public class SetRobotStateMachineCommand : Command
    {
        public readonly IInstantiator _instantiator;

        public override string Id => "SetRobotStateMachineCommand";

        public SetRobotStateMachineCommand(IInstantiator instantiator)
        {
            _instantiator = instantiator;
        }

        public void Execute(UnitEntity unitEntity)
        {
            var trigger = _instantiator.Instantiate<StateMachineService.SMTriggerBroker>();
            var stateMachine = _instantiator.Instantiate<StateMachineService.StateMachine>(new[] { trigger });

            stateMachine.Add(_instantiator.Instantiate<States.UnitMoveState>(new[] { unitEntity })
                .AddTrigger(new StateMachineService.SMTrigger(UnitEntity.UnitMoveState)));
            stateMachine.Add(_instantiator.Instantiate<States.UnitIdleState>(new[] { unitEntity })
                .AddTrigger(new StateMachineService.SMTrigger(UnitEntity.UnitIdleState)));

            unitEntity.Stats.Set("unit_sm_key", stateMachine);
        }
    }

    public class Dev_CreateUnit : MonoBehaviour
    {
        private ICommandStorage _commandStorage;
        private EntityStorage _entityStorage;

        [Inject]
        public void Construct(EntityStorage entityStorage,
            ICommandStorage commandStorage)
        {
            _commandStorage = commandStorage;
            _entityStorage = entityStorage;
        }

        /// <summary>
        /// Casts a ray from the main camera through the mouse cursor, with a maximum distance of
        /// 500 units. On a miss it outputs Vector3.zero and returns false, so callers must check
        /// the return value before using the point.
        /// </summary>
        private bool TryRayToPlaneAtMousePosition(out Vector3 positionOnPlane)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out var hit, 500f))
            {
                positionOnPlane = hit.point;
                return true;
            }
            else
            {
                positionOnPlane = Vector3.zero;
                return false;
            }
        }
    }
}
