/*
 * Asynchronously preloads every addressable asset labelled AutoLoad, one type at a time:
 * materials, video clips, audio clips, sprites, then prefabs. Materials, clips and prefabs go into
 * a GameResourcesStorageEntity keyed by object name. Sprites go to the sprite asset manager.
 */
using System.Collections.Generic;
using CommandService;
using Cysharp.Threading.Tasks;
using EntityService;
using Game;
using Services;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.U2D;
using UnityEngine.Video;

namespace Game
{
    public class LoadGameResourcesCommand : Command
    {
        public override string Id => "LoadGameResourcesCommand";

        private readonly EntityStorage _entityStorage;
        private readonly ISpriteAssetManager _spriteManager;
        
        private GameResourcesStorageEntity _resourcesEntity;

        private readonly Dictionary<string, List<SpriteAtlas>> _loadedSpriteSheets = new Dictionary<string, List<SpriteAtlas>>();
        private readonly Dictionary<string, Sprite> _loadedSprites = new Dictionary<string, Sprite>();
        private readonly Dictionary<string, List<string>> _loadedSpritesKey = new Dictionary<string, List<string>>();

        public LoadGameResourcesCommand(EntityStorage entityStorage, ISpriteAssetManager spriteManager)
        {
            _entityStorage = entityStorage;
            _spriteManager = spriteManager;
        }

        protected override async UniTask DoAsync()
        {
            _resourcesEntity = new GameResourcesStorageEntity();
            // The entity is registered while still empty and is filled by the callbacks below.
            _entityStorage.RegisterEntity(_resourcesEntity);
            await PreloadResourcesByLabel("AutoLoad", (Material material) => _resourcesEntity.AddMaterial(material.name, material));
            await PreloadResourcesByLabel("AutoLoad", (VideoClip videoClip) => _resourcesEntity.AddVideoClip(videoClip.name, videoClip));
            await PreloadResourcesByLabel("AutoLoad", (AudioClip audioClip) => _resourcesEntity.AddAudioClip(audioClip.name, audioClip));
            await PreloadResourcesByLabel("AutoLoad", (Sprite sprite) => _spriteManager.RegisterSprite(sprite.name, sprite));
            await PreloadResourcesByLabel("AutoLoad", (GameObject prefab) => _resourcesEntity.AddPrefab(prefab.name, prefab));
        }
        
        /// <summary>
        /// Looks up the resource locations matching both the label and type T, then loads each
        /// asset and awaits it in turn before passing it to the callback. The location handle is
        /// released only after every asset has been handed over.
        /// </summary>
        public async UniTask PreloadResourcesByLabel<T>(string addressableLabel, System.Action<T> callback) where T : Object
        {
            AsyncOperationHandle<System.Collections.Generic.IList<UnityEngine.ResourceManagement.ResourceLocations.IResourceLocation>> handle = Addressables.LoadResourceLocationsAsync(addressableLabel, typeof(T));
            await handle;

            foreach (var location in handle.Result)
            {
                AsyncOperationHandle<T> loadHandle = Addressables.LoadAssetAsync<T>(location);
                await loadHandle;

                callback(loadHandle.Result);
            }
            Addressables.Release(handle);
        }
    }
}
