/*
 * A pooled cell marker. The Zenject factory bound in InitPool hands out instances from a pool of
 * 16 built from a loaded prefab. OnSpawned places and colours each instance from its protocol, and
 * Despawn returns it through the pool it came from.
 */
using Cysharp.Threading.Tasks;
using Zenject;
using Services;
using UnityEngine;

namespace Game
{

    public class SelectorCellView :
        MonoBehaviour,
        IPoolable<SelectorCellViewProtocol, IMemoryPool>
    {


        [SerializeField] private MeshRenderer meshRenderer;


        private IMemoryPool _pool;


        public void OnSpawned(SelectorCellViewProtocol protocol, IMemoryPool pool)
        {
            // The parent is set first with local values kept, and the next line then overrides the
            // result with the requested world position.
            transform.SetParent(protocol.Parent, false);
            transform.position = protocol.WorldPos;
            ChangeMaterial(protocol.Material);
            _pool = pool;
        }


        public void OnDespawned()
        {
            _pool = null;
        }


        public void ChangeMaterial(Material material)
        {
            // Assigning the shared material makes no per-renderer copy, so many cells can share
            // one material.
            meshRenderer.sharedMaterial = material;
        }


        public void Despawn()
        {
            // Valid only while spawned, because OnDespawned clears the pool reference.
            _pool.Despawn(this);
        }


        public static async UniTask InitPool(DiContainer container,
            IAssetProvider assetProvider)
        {
            var groupId = "SelectorCellView";
            var go = await assetProvider.Load<GameObject>(groupId);
            var instance = go.GetComponent<SelectorCellView>();
            container
                .BindFactory<SelectorCellViewProtocol, SelectorCellView, Factory>()
                .FromPoolableMemoryPool<SelectorCellViewProtocol, SelectorCellView, Pool>(
                    poolBinder =>
                        poolBinder
                            .WithInitialSize(16)
                            .FromComponentInNewPrefab(instance)
                            .UnderTransformGroup(groupId));
        }


        public class Factory : PlaceholderFactory<SelectorCellViewProtocol, SelectorCellView> { }

        public class Pool : MonoPoolableMemoryPool<SelectorCellViewProtocol, IMemoryPool, SelectorCellView> { }
    }

}
