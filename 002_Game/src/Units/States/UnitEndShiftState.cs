/*
 * Unit state that walks the unit to its stored MoveTarget at the end of a shift, using the A*
 * AIPath on its view. When the unit arrives it fires the disable trigger, which hides the view.
 */
using EntityService;
using StateMachineService;
using UnityEngine;
using Pathfinding;
using Pathfinding.RVO;

namespace Game.Units.States
{
    public class UnitEndShiftState : State
    {
        private UnitEntity _entity;

        private UnitView _unitView;

        private const string WalkAnimation = "walk";

        public UnitEndShiftState(UnitEntity entity)
        {
            _entity = entity;
        }

        public override void Enter(params object[] args)
        {
            var target = _entity.Stats.Get<Vector3>(UnitEntity.MoveTarget).Value;
            _unitView = _entity.Stats.Get<UnitView>(UnitEntity.ViewKey).Value;
            // The move states set isStopped to true on exit, so it has to be cleared here before
            // the new destination takes effect.
            _unitView.AIPath.isStopped = false;
            _unitView.AIPath.destination = target;
            _unitView.AIPath.SearchPath();
            _entity.Stats.Get<UnitView>(UnitEntity.ViewKey).Value.PlayAnimation(WalkAnimation, true);
        }

        public override void Update()
        {
            base.Update();
            // remainingDistance is only meaningful once path calculation has finished.
            if (_unitView.AIPath.pathPending) return;

            // The arrival margin is 0.5 units past the agent's own stopping distance. For example,
            // with endReachedDistance 0.2, arrival counts at 0.7 or less.
            if (_unitView.AIPath.remainingDistance <= _unitView.AIPath.endReachedDistance + 0.5f)
            {
                SMTriggerBroker.TriggerFire(new SMTrigger(UnitEntity.UnitDisableState));
            }
        }

        public override void Exit()
        {
            _unitView.AIPath.isStopped = true;
            _entity.Stats.Get<UnitView>(UnitEntity.ViewKey).Value.PlayAnimation(WalkAnimation, false);
        }
    }
}
