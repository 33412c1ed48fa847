/*
 * Holds a global switch that turns on the asset provider's debug logging.
 */
namespace Services
{
    public static class AssetProviderSettings
    {
        public static bool IsDebug;
    }
}
