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
            // Applies this source's own factor, mult, such as SettingsData's 0.17 for music.
            var volume = PlayerPrefs.GetFloat(key, defaultValue);
            audioSource.volume = volume * mult;
        }
    }
}
