/*
 * Holds a fixed workstation prefab key and builds resource view keys; for example, "ore" gives
 * "ore_resourceView".
 */
namespace Game
{
    public static class PrefabKeys
    {
        public const string WorkstationPrefab = "workstation";

        public static string ToResourceViewKey(string resourceId) => $"{resourceId}_resourceView";
    }
}
