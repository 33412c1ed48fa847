/*
 * A pooled cell highlight. On spawn it takes its position, scale and material from a protocol, and
 * Dispose returns it to the pool it came from. InitPool loads the prefab by the type name and
 * binds a factory backed by a memory pool that starts with four instances, grouped under a
 * transform of that name.
 */
using System;
using Cysharp.Threading.Tasks;
using Services;
using UnityEngine;
using Zenject;

namespace Game
{
    public class ZoneHighlightCellView : MonoBehaviour, IPoolable<ZoneHighlightProtocol, IMemoryPool>, IDisposable
    {
        [SerializeField]
        private new Renderer renderer;

        private IMemoryPool _pool;

        public void OnSpawned(ZoneHighlightProtocol protocol, IMemoryPool pool)
        {
            _pool = pool;
            transform.position = protocol.CenterPos;
            transform.localScale = protocol.Scale;
            // Setting sharedMaterial assigns the material asset without creating a copy for this
            // renderer.
            renderer.sharedMaterial = protocol.Material;
        }

        public void OnDespawned()
        {
            // Clearing the pool reference after a despawn makes a repeated Dispose do nothing.
            _pool = null;
        }

        public void Dispose()
        {
            _pool?.Despawn(this);
        }

        public static async UniTask InitPool(DiContainer container, IAssetProvider assetProvider)
        {
            var objectName = nameof(ZoneHighlightCellView);
            // The asset has to finish loading before the binding, because the prefab component is
            // taken from the loaded object.
            var go = await assetProvider.Load<GameObject>(objectName);
            var instance = go.GetComponent<ZoneHighlightCellView>();
            container.BindFactory<ZoneHighlightProtocol, ZoneHighlightCellView, Factory>()
                .FromPoolableMemoryPool<ZoneHighlightProtocol, ZoneHighlightCellView, Pool>(poolBinder => poolBinder
                    .WithInitialSize(4)
                    .FromComponentInNewPrefab(instance)
                    .UnderTransformGroup(objectName));
        }

        public class Factory : PlaceholderFactory<ZoneHighlightProtocol, ZoneHighlightCellView>
        {
        }

        public class Pool : MonoPoolableMemoryPool<ZoneHighlightProtocol, IMemoryPool, ZoneHighlightCellView>
        {
        }
    }
}
