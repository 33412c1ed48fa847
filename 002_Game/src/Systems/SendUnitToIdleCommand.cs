/*
 * Sends a unit to a random position in the idle room, unless its unit_is_resting stat is true. The
 * state machine is first switched to the idle state. The action type and target are then written,
 * and the machine is switched to the move state.
 */
using CommandService;
using EntityService;
using Game.IdleRoom;
using Game.Units;
using Game.Units.States;
using StateMachineService;
using UnityEngine;


namespace Game.Systems
{
    public class SendUnitToIdleCommand : Command
    {
        private readonly EntityStorage _entityStorage;

        public SendUnitToIdleCommand(EntityStorage entityStorage)
        {
            _entityStorage = entityStorage;
        }

        public override string Id => "SendUnitToIdleCommand";

        public void Execute(UnitEntity unit)
        {
            if (unit.Stats.Get("unit_is_resting", false).Value)
            {
                return;
            }

            unit.Stats.Get("unit_sm_key", (StateMachine)null).Value.Change<UnitIdleState>();

            unit.Stats.Set("unit_action_type", UnitActionType.Idle);
            var target = _entityStorage.GetSingleByType<IdleRoomEntity>().GetRandomRoomPosition();
            // The target is written before the switch to the move state below.
            unit.Stats.Set("unit_target", target);

            unit.Stats.Get("unit_sm_key", (StateMachine)null).Value.Change<UnitMoveState>();
        }
    }
}
