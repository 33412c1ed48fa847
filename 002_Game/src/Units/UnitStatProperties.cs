/*
 * Wraps UnitEntity's string stat keys in typed StatKey fields, so code that reads a unit's stats
 * gets its view, state machine, working and resting flags, move target, action type and sprite,
 * urgent-work and briefing flags with their value types.
 */
using EntityService;
using Game.Systems;
using StateMachineService;
using UnityEngine;

namespace Game.Units
{
    /// <summary>
    /// Typed keys for the unit stats; each names the same stat as UnitEntity's string key.
    /// </summary>
    public static class UnitStatProperties
    {
        public static readonly StatKey<UnitView> View = new StatKey<UnitView>(UnitEntity.ViewKey);
        public static readonly StatKey<StateMachine> UnitSm = new StatKey<StateMachine>(UnitEntity.SMkey);
        /// <summary>
        /// Named for working, but it reads the stat stored under UnitEntity.IsBusy.
        /// </summary>
        public static readonly StatKey<bool> UnitIsWorking = new StatKey<bool>(UnitEntity.IsBusy);
        /// <summary>
        /// Named for resting, but it reads the stat stored under UnitEntity.IsIdle.
        /// </summary>
        public static readonly StatKey<bool> IsResting = new StatKey<bool>(UnitEntity.IsIdle);
        public static readonly StatKey<Vector3> UnitTarget = new StatKey<Vector3>(UnitEntity.MoveTarget);
        public static readonly StatKey<UnitActionType> UnitActionType = new StatKey<UnitActionType>(UnitEntity.ActionType);
        public static readonly StatKey<Sprite> UnitActionTypeSprite = new StatKey<Sprite>(UnitEntity.ActionTypeSprite);
        public static readonly StatKey<bool> UnitHasUrgentWork = new StatKey<bool>(UnitEntity.HasUrgentWork);
        public static readonly StatKey<bool> UnitHasBriefing = new StatKey<bool>(UnitEntity.HasBriefing);
    }
}
