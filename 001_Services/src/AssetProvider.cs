/*
 * Wraps Addressables: Init initializes the catalog, downloads any remote dependencies, and loads
 * the registered asset groups in registration order before setting IsInitialized and completing
 * IsComplete. Load returns the cached result once a handle for that key has succeeded, and
 * otherwise starts a load whose handle is recorded under the address or AssetGUID. Release and
 * Cleanup free the recorded handles. Groups must be registered before Init, and Release needs the
 * same key that Load used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Object = UnityEngine.Object;

namespace Services
{
    public class AssetProvider : MonoBehaviour, IAssetProvider
    {
        public bool IsInitialized { get; private set; } = false;
        public UniTaskCompletionSource IsComplete => _isComplete;

        private readonly UniTaskCompletionSource _isComplete = new();
        
        private readonly List<IAssetGroupData> _assetGroupList = new();
        
        /// <summary>
        /// Holds one succeeded handle per key, filled by the Completed callback, so only finished
        /// successful loads are served from here.
        /// </summary>
        private readonly Dictionary<string, AsyncOperationHandle> _completedCache = new();
        /// <summary>
        /// Holds every handle started for a key, including duplicates started before the first one
        /// completed; Release frees all of them.
        /// </summary>
        private readonly Dictionary<string, List<AsyncOperationHandle>> _handles = new();
        
        public async UniTask Init()
        {
            var locator = await Addressables.InitializeAsync();

            var downloadComplete = new UniTaskCompletionSource();
            // StartDownload can return while the download coroutine is still running, so the
            // completion source is awaited separately.
            await StartDownload(downloadComplete, locator);
            await downloadComplete.Task;

            foreach (var asset in _assetGroupList)
                await asset.Load();

            IsInitialized = true;

            if (AssetProviderSettings.IsDebug) 
                Debug.Log("AssetProvider Init Complete");
            
            _isComplete.TrySetResult();
        }

        public async UniTask<T> Load<T>(string address) where T : class
        {
            // A cache hit starts no new handle; if the key was cached as another type, the as cast
            // yields null instead of throwing.
            if (_completedCache.TryGetValue(address, out AsyncOperationHandle completedHandle))
                return completedHandle.Result as T;
                
            return await RunWithCacheOnComplete(Addressables.LoadAssetAsync<T>(address), address);
        }

        public async UniTask<T> Load<T>(AssetReference assetReference) where T : class
        {
            if (_completedCache.TryGetValue(assetReference.AssetGUID, out AsyncOperationHandle completedHandle))
                return completedHandle.Result as T;
                
            return await RunWithCacheOnComplete(Addressables.LoadAssetAsync<T>(assetReference), assetReference.AssetGUID);
        }

        public void RegisterAssetGroupData(IAssetGroupData groupData)
        {
            _assetGroupList.Add(groupData);
        }

        public void Release(string address)
        {
            // A key that is still loading or that failed has no cache entry, so its handles are
            // left held here.
            if (!_handles.ContainsKey(address) || !_completedCache.ContainsKey(address))
                return;

            foreach (AsyncOperationHandle resourceHandle in _handles[address])
                Addressables.Release(resourceHandle);
            _completedCache.Remove(address);
            _handles.Remove(address);
        }
        
        public void Cleanup()
        {
            // Releases every recorded handle, including in-flight ones, and empties both maps;
            // IsInitialized and the registered groups are kept.
            foreach (AsyncOperationHandle resourceHandle in _handles.Values.SelectMany(resourceHandles => resourceHandles))
                Addressables.Release(resourceHandle);

            _completedCache.Clear();
            _handles.Clear();
        }

        private async UniTask StartDownload(UniTaskCompletionSource isDownloadComplete,
            UnityEngine.AddressableAssets.ResourceLocators.IResourceLocator locator)
        {
            var sizeHandle = Addressables.GetDownloadSizeAsync(locator.Keys);
            long size = await sizeHandle.Task;
            Addressables.Release(sizeHandle);
            if (AssetProviderSettings.IsDebug) Debug.Log("ASSETS SIZE:" + size);
            
            // A size of zero completes the source at once; otherwise the Download coroutine
            // completes it.
            if (size > 0)
                StartCoroutine(Download(locator.Keys, isDownloadComplete));
            else
                isDownloadComplete.TrySetResult();
        }

        private IEnumerator Download(IEnumerable<object> keys, UniTaskCompletionSource isDownloadComplete)
        {
            if (AssetProviderSettings.IsDebug) Debug.Log("Start DownloadDependenciesAsync");
            
            AsyncOperationHandle downloadHandle =
                Addressables.DownloadDependenciesAsync(keys, Addressables.MergeMode.Union);

            float progress = 0;

            yield return new WaitForEndOfFrame();

            // A status of None means the operation is still running.
            while (downloadHandle.Status == AsyncOperationStatus.None)
            {
                float percentageComplete = downloadHandle.GetDownloadStatus().Percent;

                // The 10% threshold means that after a logged value of 0.5 the next log needs more
                // than 0.55; starting from 0, any positive percent is logged.
                if (percentageComplete > progress * 1.1)
                {
                    if (AssetProviderSettings.IsDebug) Debug.Log("DownloadDependenciesAsync progress:" + percentageComplete);
                    progress = percentageComplete;
                }

                yield return null;
            }

            Addressables.Release(downloadHandle);
            yield return new WaitForEndOfFrame();
            
            if (AssetProviderSettings.IsDebug) Debug.Log("Complete DownloadDependenciesAsync");
            
            isDownloadComplete.TrySetResult();
        }

        private async UniTask<T> RunWithCacheOnComplete<T>(AsyncOperationHandle<T> handle,  string cacheKey) where T : class
        {
            // The callback is attached before the await so that a succeeded handle enters the
            // cache; a failed handle is recorded only in _handles.
            handle.Completed += completeHandle =>
            {
                if (completeHandle.Status == AsyncOperationStatus.Succeeded)
                    _completedCache[cacheKey] = completeHandle;
            };
            
            AddHandle<T>(cacheKey, handle);
            
            return await handle.ToUniTask();
        }

        private void AddHandle<T>(string key, AsyncOperationHandle handle) where T : class
        {
            if (!_handles.TryGetValue(key, out List<AsyncOperationHandle> resourceHandles))
            {
                resourceHandles = new List<AsyncOperationHandle>();
                _handles[key] = resourceHandles;
            }

            resourceHandles.Add(handle);
        }
    }
}
