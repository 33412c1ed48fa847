/*
 * Loads every asset of type T under a group key through Addressables and reports each one as a
 * step of (asset, count loaded so far, total). Load resolves the locations, pushes each asset
 * through the protected progress command as it arrives, releases the locations handle, then
 * disposes the subscriptions that subclasses added to compositeDisposable.
 */
using System;
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace Services
{
    public abstract class AssetGroupData<T> : IAssetGroupData
    {
        private readonly string _groupId;

        protected readonly ReactiveCommand<(T asset, int, int)> internalLoadProgressStep = new();
        protected readonly CompositeDisposable compositeDisposable = new();

        public AssetGroupData(string groupId) =>
            _groupId = groupId;

        public async UniTask Load()
        {
            var assetType = typeof(T);
            var locationsHandle = Addressables.LoadResourceLocationsAsync(_groupId, assetType);
            var resourceLocations = await locationsHandle;

            int currentLoadCountProgress = 0;
            int totalAssetsCount = resourceLocations.Count;

            await Addressables.LoadAssetsAsync<T>(resourceLocations, LoadCallback).Task;
            Addressables.Release(locationsHandle);

            Dispose();

            void LoadCallback(T asset)
            {
                // The counter is pre-incremented, so the first asset reports 1 and the last
                // reports the total, e.g. (asset, 3, 3) for a three-asset group.
                internalLoadProgressStep.Execute((asset, ++currentLoadCountProgress, totalAssetsCount));
            }
        }

        protected virtual void Dispose()
        {
            compositeDisposable.Clear();
            compositeDisposable.Dispose();
        }
    }
}
