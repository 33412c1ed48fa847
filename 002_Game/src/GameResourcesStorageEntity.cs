/*
 * Holds loaded materials, prefabs, video clips and audio clips in four separate string-keyed
 * tables, so one key can name a different asset of each kind. Adding a key that already exists
 * replaces the old asset. Getting a missing key returns null instead of throwing.
 */
using System.Collections.Generic;
using EntityService;
using UnityEngine;
using UnityEngine.Video;

namespace Game
{
    public class GameResourcesStorageEntity : IEntity
    {
        public string Guid => nameof(GameResourcesStorageEntity);

        private readonly Dictionary<string, Material> _materials = new Dictionary<string, Material>();
        private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, VideoClip> _videoClips = new Dictionary<string, VideoClip>();
        private readonly Dictionary<string, AudioClip> _audioClips = new Dictionary<string, AudioClip>();
        
        /// <summary>
        /// A null key throws ArgumentNullException from the dictionary, both when adding and when
        /// getting.
        /// </summary>
        public void AddVideoClip(string key, VideoClip clip) => _videoClips[key] = clip;
        public VideoClip GetVideoClip(string key) => _videoClips.TryGetValue(key, out var match) ? match : null;

        public void AddAudioClip(string key, AudioClip clip) => _audioClips[key] = clip;
        public AudioClip GetAudioClip(string key) => _audioClips.TryGetValue(key, out var match) ? match : null;

        public void AddMaterial(string key, Material material) => _materials[key] = material;
        public Material GetMaterial(string key) => _materials.TryGetValue(key, out var match) ? match : null;

        public void AddPrefab(string key, GameObject prefab) => _prefabs[key] = prefab;
        public GameObject GetPrefab(string key) => _prefabs.TryGetValue(key, out var match) ? match : null;
    }
}
