/*
 * Unit state that returns the unit's view to its memory pool on entry. After that, the view keeps
 * no pool reference.
 */
using EntityService;
using StateMachineService;

namespace Game.Units.States
{
    public class UnitDisposeState : State
    {
        private readonly UnitEntity _entity;

        public UnitDisposeState(UnitEntity entity)
        {
            _entity = entity;
        }

        public override void Enter(params object[] args)
        {
            var unitView = _entity.Stats.Get<UnitView>(UnitEntity.ViewKey).Value;
            unitView.Despawn();
        }

        public override void Exit()
        {
        }
    }
}
