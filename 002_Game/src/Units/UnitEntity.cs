/*
 * Holds a unit's data in an EntityStats map keyed by string constants. Those keys cover model and
 * position data, the view, state-machine trigger keys, status flags, the action type and sprite,
 * and the movement target. States and commands read and write these keys. The entity forwards the
 * current action sprite to its view and returns the view to its pool on disposal.
 */
using EntityService;
using Game.Utils;
using Services;
using UniRx;
using UnityEngine;
using Zenject;

namespace Game.Units
{
    public class UnitEntity : SceneEntity
    {
        public const string ModelKey = "unit_model_key";
        public const string PositionKey = "unit_position_key";
        public const string ViewKey = "unit_view_key";
        public const string NameKey = "unit_name_key";
        public const string AvatarKey = "unit_avatar_key";
        public const string CapacityKey = "unit_capacity_key";

        /// <summary>
        /// These state keys label the SMTriggers registered by the state-machine commands. A state
        /// fires one of them to switch the unit to the matching state.
        /// </summary>
        public const string SMkey = "unit_sm_key";
        public const string UnitMoveState = "unit_move_state";
        public const string UnitIdleState = "unit_idle_state";
        public const string UnitBusyState = "unit_busy_state";
        public const string UnitStartShiftState = "unit_start_shift_state";
        public const string UnitEndShiftState = "unit_end_shift_state";
        public const string UnitDisposeState = "unit_dispose_state";
        public const string UnitDisableState = "unit_disable_state";
        public const string UnitBriefingState = "unit_briefing_state";

        /// <summary>
        /// The string values differ from the constant names, so always refer to these keys through
        /// the constants.
        /// </summary>
        public const string IsBusy = "unit_is_working";
        public const string IsIdle = "unit_is_resting";

        public const string ActionType = "unit_action_type";
        public const string ActionTypeSprite = "unit_action_type_sprite";

        public const string HasUrgentWork = "unit_has_urgent_work";
        public const string HasBriefing = "unit_has_briefing";

        public const string MoveTarget = "unit_target";

        public EntityStats Stats;

        private readonly IInstantiator _instantiator;

        public UnitEntity(string guid) : base(guid)
        {
            Stats = new EntityStats();
        }

        /// <summary>
        /// Requires both ActionTypeSprite and ViewKey to be set in Stats already. The default of
        /// false passes the sprite to the view in timed mode.
        /// </summary>
        public void ShowCurrentActionSprite(bool constantly = false)
        {
            var sprite = Stats.Get<Sprite>(ActionTypeSprite).Value;
            Stats.Get<UnitView>(ViewKey).Value.SetActionImage(sprite, constantly);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Base disposal runs first. The view is then despawned back to the pool that spawned
            // it.
            Stats.Get<UnitView>(ViewKey).Value.Despawn();
        }
    }
}
