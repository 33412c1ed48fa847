/*
 * Wraps a pooled UI panel that gives callers a container transform to fill and a close button to
 * wire. InitPool must finish awaiting the prefab load before the Factory can create instances.
 * Each created panel comes from a pool prefilled with four copies, and Despawn hands it back after
 * removing the close button's listeners.
 */
using Cysharp.Threading.Tasks;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.Structures.UI
{
    public class UIObjectSelector : MonoBehaviour, IPoolable<IMemoryPool>
    {
        [SerializeField] private Transform container;
        [SerializeField] private Button    closeButton;

        private IMemoryPool _pool;

        public Button    CloseButton => closeButton;
        public Transform Container   => container;

        public void OnDespawned()
        {
            _pool = null;
        }

        public void OnSpawned(IMemoryPool pool)
        {
            _pool = pool;
            // The close button is shown again on every spawn, undoing any hiding done by a
            // previous user of this pooled instance.
            closeButton.gameObject.SetActive(true);
        }

        public void Despawn()
        {
            closeButton.onClick.RemoveAllListeners();
            _pool.Despawn(this);
        }

        public static async UniTask InitPool(DiContainer container, IAssetProvider assetProvider)
        {
            var prefab = await assetProvider.Load<GameObject>("UIObjectSelector");
            container.BindFactory<UIObjectSelector, Factory>()
                .FromPoolableMemoryPool<UIObjectSelector, Pool>(poolBinder => poolBinder
                    .WithInitialSize(4)
                    .FromComponentInNewPrefab(prefab)
                    .UnderTransformGroup("UIObjectSelector"));
        }


        public class Factory : PlaceholderFactory<UIObjectSelector>
        {
        }

        public class Pool : MonoPoolableMemoryPool<IMemoryPool, UIObjectSelector>
        {
        }
    }
}
