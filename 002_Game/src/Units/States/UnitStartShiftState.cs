/*
 * Unit state that starts a shift. It turns the unit's view back on and walks it to its MoveTarget.
 * On arrival it goes to briefing if HasBriefing is set, or to idle otherwise. HasBriefing defaults
 * to false when it is missing.
 */
using EntityService;
using StateMachineService;
using UnityEngine;
using Pathfinding;

namespace Game.Units.States
{
    public class UnitStartShiftState : State
    {
        private UnitEntity _entity;
        private UnitView _unitView;

        private const string WalkAnimation = "walk";

        public UnitStartShiftState(UnitEntity entity)
        {
            _entity = entity;
        }

        public override void Enter(params object[] args)
        {
            // IsIdle is set while the unit is still walking. Exit does not reset it.
            _entity.Stats.Set(UnitEntity.IsIdle, true);

            var target = _entity.Stats.Get<Vector3>(UnitEntity.MoveTarget).Value;
            _unitView = _entity.Stats.Get<UnitView>(UnitEntity.ViewKey).Value;
            _unitView.AIPath.isStopped = false;
            _unitView.AIPath.destination = target;
            _unitView.AIPath.SearchPath();
            // The view must be reactivated here, because UnitDisableState deactivates it at the
            // end of a shift.
            _unitView.ActivateView(true);
            _unitView.PlayAnimation(WalkAnimation, true);
        }

        public override void Update()
        {
            base.Update();
            if (_unitView.AIPath.pathPending) return;

            if (_unitView.AIPath.remainingDistance <= _unitView.AIPath.endReachedDistance + 0.5f)
            {
                // After a briefing, UnitBriefingState clears this flag, so the next arrival goes
                // straight to idle.
                if (_entity.Stats.Get<bool>(UnitEntity.HasBriefing, false).Value)
                    SMTriggerBroker.TriggerFire(new SMTrigger(UnitEntity.UnitBriefingState));
                else
                    SMTriggerBroker.TriggerFire(new SMTrigger(UnitEntity.UnitIdleState));
            }
        }

        public override void Exit()
        {
            _unitView.AIPath.isStopped = true;
            _unitView.PlayAnimation(WalkAnimation, false);
        }
    }
}
