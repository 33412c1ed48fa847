/*
 * Serializable holder for the SFX, music and mouse level values.
 */
namespace Game.UserData
{
    [System.Serializable]
    public class SettingsModel
    {
        public float SFXLevel;
        public float MusicLevel;
        public float MouseLevel;
    }
}
