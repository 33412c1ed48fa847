using System.Collections.Generic;
using UnityEngine;

namespace Services
{
    public class SpriteAssetManager : ISpriteAssetManager
    {
        private readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        /// <summary>
        /// A missing key gives null; callers that expect some keys to be absent pass false to keep
        /// the log quiet.
        /// </summary>
        public Sprite GetSprite(string key, bool logIfMissing = true)
        {
            if (_sprites.TryGetValue(key, out var sprite))
                return sprite;

            if (logIfMissing)
                Debug.LogWarning("Sprite not found: " + key);
            return null;
        }

        public void RegisterSprite(string key, Sprite sprite)
        {
            _sprites[key] = sprite;
        }
    }
}
