using UnityEngine;

namespace Game.SessionData
{
    public class MonoAudioSourceLoad : MonoBehaviour
    {
        [SerializeField] private AudioSource audioSource;

        [SerializeField] private string key;
        [SerializeField] private float defaultValue;
        [SerializeField] private float mult;

        private void Awake()
        {
            // Applies the 0.17 music factor used by SettingsData. The mult field is not read here.
            var volume = PlayerPrefs.GetFloat(key, defaultValue);
            var volumeDesired = volume * 0.17f;
            audioSource.volume = volumeDesired;
        }
    }
}
