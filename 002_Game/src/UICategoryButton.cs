/*
 * Pooled build-menu category tab driven by its protocol. OnSpawned parents the tab, sets the label
 * and lock, and follows SelectedCommand. A click forwards the category id through ClickCommand.
 * DespawnCommand clears the protocol's subscriptions and returns the tab to the pool. InitPool
 * binds the factory only after the prefab loads, so it has to be awaited before any tab is
 * spawned.
 */
using Cysharp.Threading.Tasks;
using Services;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game
{
    /// <summary>
    /// Pooled build-menu category tab. A locked tab shows its lock and ignores clicks.
    /// </summary>
    public class UICategoryButton : UIPoolItemView, IPoolable<UICategoryButtonProtocol, IMemoryPool>
    {
        [SerializeField] private Button button;
        [SerializeField] private TextMeshProUGUI categoryNameLabel;
        [SerializeField] private GameObject selectedObject;
        [SerializeField] private GameObject lockedObject;

        private UICategoryButtonProtocol _protocol;
        private IMemoryPool _pool;

        public void OnSpawned(UICategoryButtonProtocol protocol, IMemoryPool pool)
        {
            // The protocol is kept for OnClick and Despawn; the pool is kept for Despawn.
            _protocol = protocol;
            _pool = pool;
            // Passing false keeps the prefab's local layout instead of its world position.
            transform.SetParent(_protocol.Parent, false);

            categoryNameLabel.text = _protocol.CategoryName;
            lockedObject.SetActive(_protocol.IsLocked);
            // Every tab starts unselected until SelectedCommand emits true.
            selectedObject.SetActive(false);

            // Both subscriptions go on the protocol's disposable, which Despawn clears, so a
            // reused tab stops hearing the old protocol.
            _protocol.SelectedCommand
                .Subscribe(isSelected => selectedObject.SetActive(isSelected))
                .AddTo(_protocol.CompositeDisposable);

            _protocol.DespawnCommand
                .Subscribe(_ => Despawn())
                .AddTo(_protocol.CompositeDisposable);

            // Removed again in OnDespawned, so a reused tab keeps a single listener.
            button.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            // The lock is read from the protocol at click time, which matches the lock shown at
            // spawn.
            if (_protocol.IsLocked)
                return;

            _protocol.ClickCommand.Execute(_protocol.CategoryId);
        }

        private void Despawn()
        {
            // This clear also ends the DespawnCommand subscription that called it, so a later
            // emission cannot despawn the tab twice.
            _protocol.CompositeDisposable.Clear();
            _pool.Despawn(this);
        }

        public void OnDespawned()
        {
            button.onClick.RemoveListener(OnClick);
            _pool = null;
        }

        public static async UniTask InitPool(DiContainer container, IAssetProvider assetProvider)
        {
            string groupId = nameof(UICategoryButton);
            // The prefab's asset key is the class name, and the same name labels the pool's
            // transform group.
            var go = await assetProvider.Load<GameObject>(groupId);
            var instance = go.GetComponent<UICategoryButton>();
            // The pool starts with five tabs built from the loaded prefab.
            container.BindFactory<UICategoryButtonProtocol, UICategoryButton, Factory>()
                .FromPoolableMemoryPool<UICategoryButtonProtocol, UICategoryButton, Pool>(poolBinder => poolBinder
                    .WithInitialSize(5)
                    .FromComponentInNewPrefab(instance)
                    .UnderTransformGroup(groupId));
        }

        public class Factory : PlaceholderFactory<UICategoryButtonProtocol, UICategoryButton>
        {
        }

        public class Pool : MonoPoolableMemoryPool<UICategoryButtonProtocol, IMemoryPool, UICategoryButton>
        {
        }
    }
}
