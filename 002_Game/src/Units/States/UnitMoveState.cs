/*
 * Unit state that walks a unit to its stored MoveTarget along an AIPath. On arrival it hands the
 * unit to the next state according to its ActionType: an Idle action goes to the idle state, and
 * any other action goes to busy. A missing ActionType counts as Work, so it also goes to busy.
 */
using EntityService;
using StateMachineService;
using UnityEngine;
using Pathfinding;
using Pathfinding.RVO;

namespace Game.Units.States
{
    public class UnitMoveState : State
    {
        private readonly EntityStorage _entityStorage;
        private readonly UnitEntity _entity;

        private RVOController _rvoController;
        private UnitView _unitView;

        private const string WalkAnimation = "walk";

        public UnitMoveState(EntityStorage entityStorage, UnitEntity entity)
        {
            _entityStorage = entityStorage;
            _entity = entity;
        }

        public override void Enter(params object[] args)
        {
            var target = _entity.Stats.Get<Vector3>(UnitEntity.MoveTarget).Value;
            _unitView = _entity.Stats.Get<UnitView>(UnitEntity.ViewKey).Value;
            _unitView.AIPath.isStopped = false;
            _unitView.AIPath.destination = target;
            // SearchPath asks for a new path right away. Update then waits for pathPending to
            // clear.
            _unitView.AIPath.SearchPath();
            _entity.Stats.Get<UnitView>(UnitEntity.ViewKey).Value.PlayAnimation(WalkAnimation, true);
        }

        public override void Update()
        {
            base.Update();
            if (_unitView.AIPath.pathPending) return;

            // Arrival uses the agent's endReachedDistance plus 0.5 units. For example, with a
            // stopping distance of 0.3 the unit arrives at 0.8 or less.
            if (_unitView.AIPath.remainingDistance <= _unitView.AIPath.endReachedDistance + 0.5f)
            {
                if (_entity.Stats.Get<Systems.UnitActionType>(UnitEntity.ActionType, Systems.UnitActionType.Work).Value == Systems.UnitActionType.Idle)
                {
                    // The return stops the busy trigger from also firing on the same frame.
                    SMTriggerBroker.TriggerFire(new SMTrigger(UnitEntity.UnitIdleState));
                    return;
                }
                SMTriggerBroker.TriggerFire(new SMTrigger(UnitEntity.UnitBusyState));
            }
        }

        public override void Exit()
        {
            _unitView.AIPath.isStopped = true;
            _entity.Stats.Get<UnitView>(UnitEntity.ViewKey).Value.PlayAnimation(WalkAnimation, false);
        }
    }
}
