/*
 * Builds sprite keys from ids: a structure id gets "_big" or "_small" appended, and a resource id
 * is used unchanged. The two sign keys are fixed.
 */
using UnityEngine;

namespace Game
{
    public static class SpriteKeys
    {
        public static string ToBuildingBigIconName(string structureId) => structureId + "_big";
        public static string ToBuildingSmallIconName(string structureId) => structureId + "_small";
        public static string ToResourceIconKey(string resourceId) => resourceId;

        public const string PortBlockedSign = "port_blocked_sign";
        public const string ResourceBackgroundSign = "resource_background_sign";
    }
}
