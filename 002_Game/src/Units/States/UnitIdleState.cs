/*
 * Unit state for resting. It sets IsIdle, plays the idle animation and shows the idle sprite
 * without the timed hide. Exit clears the flag and stops the animation.
 */
using EntityService;
using Services;
using StateMachineService;
using UnityEngine;

namespace Game.Units.States
{
    public class UnitIdleState : State
    {
        private readonly UnitEntity _entity;
        private readonly ISpriteAssetManager _spriteAssetManager;
        private const string IdleAnimation = "idle";

        public UnitIdleState(UnitEntity entity,
            ISpriteAssetManager spriteAssetManager)
        {
            _entity = entity;
            _spriteAssetManager = spriteAssetManager;
        }

        public override void Enter(params object[] args)
        {
            _entity.Stats.Get<UnitView>(UnitEntity.ViewKey).Value.PlayAnimation(IdleAnimation, true);
            _entity.Stats.Set(UnitEntity.IsIdle, true);

            var sprite = _spriteAssetManager.GetSprite("unit_idle_sprite");
            _entity.Stats.Set(UnitEntity.ActionTypeSprite, sprite);
            // Passing true keeps the sprite shown until another sprite replaces it. It is not
            // hidden after the usual 3-second interval.
            _entity.ShowCurrentActionSprite(true);
        }

        public override void Exit()
        {
            _entity.Stats.Set(UnitEntity.IsIdle, false);
            _entity.Stats.Get<UnitView>(UnitEntity.ViewKey).Value.PlayAnimation(IdleAnimation, false);
        }
    }
}
