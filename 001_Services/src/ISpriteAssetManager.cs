using UnityEngine;

namespace Services
{
    /// <summary>
    /// Sprites by key: the asset name of each sprite loaded at startup.
    /// </summary>
    public interface ISpriteAssetManager
    {
        Sprite GetSprite(string key, bool logIfMissing = true);
        void RegisterSprite(string key, Sprite sprite);
    }
}
