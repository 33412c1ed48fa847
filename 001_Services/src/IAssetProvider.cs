/*
 * Declares the asset provider's public surface: initialization and its completion signal, keyed
 * loading by address or asset reference, group registration, and release of handles.
 */
using Cysharp.Threading.Tasks;
using UnityEngine.AddressableAssets;

namespace Services
{
    public interface IAssetProvider
    {
        bool IsInitialized { get; }
        UniTaskCompletionSource IsComplete { get; }
        
        UniTask Init();

        UniTask<T> Load<T>(string address) where T : class;
        UniTask<T> Load<T>(AssetReference assetReference) where T : class;

        void RegisterAssetGroupData(IAssetGroupData groupData);
        void Release(string address);
        void Cleanup();
    }
}
