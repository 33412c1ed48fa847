/*
 * Unit state in which the unit faces the chief's position in the idle room for as long as the
 * state lasts. It shows the briefing sprite permanently and holds a temporary
 * BriefingInProcessFlag. Leaving the state releases the flag and clears HasBriefing.
 */
using Services;
using StateMachineService;
using UnityEngine;

namespace Game.Units.States
{
    public class UnitBriefingState : State
    {
        private readonly UnitEntity _entity;
        private readonly ISpriteAssetManager _spriteAssetManager;
        private readonly EntityService.EntityStorage _entityStorage;
        private readonly IFlagsManager _flags;
        private Transform _target;
        private System.IDisposable _briefingFlag;

        public UnitBriefingState(UnitEntity entity,
            ISpriteAssetManager spriteAssetManager,
            EntityService.EntityStorage entityStorage,
            IFlagsManager flags)
        {
            _entity = entity;
            _spriteAssetManager = spriteAssetManager;
            _entityStorage = entityStorage;
            _flags = flags;
        }

        public override void Enter(params object[] args)
        {
            var sprite = _spriteAssetManager.GetSprite("unit_briefing_sprite");
            _entity.Stats.Set(UnitEntity.ActionTypeSprite, sprite);
            _entity.ShowCurrentActionSprite(true);
            // The target is looked up once, on entry, and each Update turns toward its current
            // position.
            _target = _entityStorage.GetSingleByType<IdleRoom.IdleRoomEntity>().GetChiefPosition();
            // The flag lasts only as long as the returned handle, and Exit disposes that handle.
            _briefingFlag = _flags.AddTemporalFlag<BriefingInProcessFlag>();
        }

        public override void Update()
        {
            var unitView = _entity.Stats.Get<UnitView>(UnitEntity.ViewKey).Value;
            unitView.transform.LookAt(_target.position);
        }

        public override void Exit()
        {
            // Clearing HasBriefing means the next time UnitStartShiftState finishes its walk, it
            // sends the unit to idle instead of back to briefing.
            _entity.Stats.Set(UnitEntity.HasBriefing, false);
            _briefingFlag.Dispose();
        }
    }
}
