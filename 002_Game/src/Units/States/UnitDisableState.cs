/*
 * Unit state that hides the unit by deactivating its view's GameObject. UnitStartShiftState turns
 * the view back on.
 */
using StateMachineService;

namespace Game.Units.States
{
    public class UnitDisableState : State
    {
        private readonly UnitEntity _entity;

        public UnitDisableState(UnitEntity entity)
        {
            _entity = entity;
        }

        public override void Enter(params object[] args)
        {
            var unitView = _entity.Stats.Get<UnitView>(UnitEntity.ViewKey).Value;
            unitView.ActivateView(false);
        }

        public override void Exit()
        {
        }
    }
}
