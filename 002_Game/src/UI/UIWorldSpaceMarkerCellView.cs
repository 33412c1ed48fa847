/*
 * Pooled marker view that follows the screen position and size streams of the protocol it is
 * spawned with and shows optional background and foreground sprites. OnSpawned clears earlier
 * subscriptions, reparents the view and subscribes again. Firing the protocol's DisposeAction or
 * calling Dispose returns the view to the pool, and OnDespawned drops its subscriptions and pool
 * reference. InitPool must finish before the Factory is used, because it binds the Factory to a
 * pool of prefab instances.
 */
using System;
using Services;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using Zenject;

namespace Game.UI
{
    public class UIWorldSpaceMarkerCellView : MonoBehaviour, IPoolable<WorldSpaceUiMarkerProtocol, IMemoryPool>, IDisposable
    {
        [SerializeField] private Image backgroundImage;
        [SerializeField] private Image foregroundImage;
        [SerializeField] private RectTransform rectTransform;
        /// <summary>
        /// Holds every subscription made in OnSpawned; it is cleared rather than disposed, so it
        /// stays usable across spawns.
        /// </summary>
        private CompositeDisposable _compositeDisposable = new CompositeDisposable();
        private IMemoryPool _pool;
        private Vector3 _cachedPos;

        public void OnSpawned(WorldSpaceUiMarkerProtocol protocol, IMemoryPool pool)
        {
            _compositeDisposable.Clear();
            _pool = pool;

            rectTransform.SetParent(protocol.Parent, false);

            protocol.ScreenPositionProperty.Subscribe(pos =>
            {
                transform.position = pos;
                // The latest position is kept so the size handler can set it again after each
                // resize.
                _cachedPos = pos;
            }).AddTo(_compositeDisposable);

            protocol.SizeProperty.Subscribe(size =>
            {
                rectTransform.sizeDelta = size;
                rectTransform.position = _cachedPos;
            }).AddTo(_compositeDisposable);

            var hasForeground = protocol.ForegroundIcon != null;
            var hasBackground = protocol.BackgroundIcon != null;
            if (hasBackground)
            {
                backgroundImage.sprite = protocol.BackgroundIcon;
                // The background is tinted white, with only the protocol's alpha applied.
                backgroundImage.color = new Color(1f, 1f, 1f, protocol.Alpha);
            }
            backgroundImage.enabled = hasBackground;
            
            if (hasForeground)
            {
                foregroundImage.sprite = protocol.ForegroundIcon;
                // Centers the foreground at ForegroundIconSizeCf of its parent: a factor of 0.6
                // gives an offset of 0.2 and anchors from 0.2 to 0.8, and the zero offsets make it
                // fill exactly that span.
                var offset = (1f - protocol.ForegroundIconSizeCf) * 0.5f;
                var rect = foregroundImage.rectTransform;
                rect.anchorMin = offset * Vector2.one;
                rect.anchorMax = (1f - offset) * Vector2.one;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
            }

            foregroundImage.enabled = hasForeground;

            protocol.DisposeAction.Subscribe(_ => Dispose()).AddTo(_compositeDisposable);
        }
        public void OnDespawned()
        {
            _compositeDisposable.Clear();
            _pool = null;
        }

        public void Dispose()
        {
            // OnDespawned nulls _pool, so a second Dispose on a despawned view does nothing.
            _pool?.Despawn(this);
        }

        public class Factory : PlaceholderFactory<WorldSpaceUiMarkerProtocol, UIWorldSpaceMarkerCellView>
        {
        }

        public class Pool : MonoPoolableMemoryPool<WorldSpaceUiMarkerProtocol, IMemoryPool, UIWorldSpaceMarkerCellView>
        {
        }
        
        public static async UniTask InitPool(DiContainer container, IAssetProvider assetProvider)
        {
            var objectName = "UIWorldSpaceMarkerCellView";
            var go = await assetProvider.Load<GameObject>(objectName);
            var instance = go.GetComponent<UIWorldSpaceMarkerCellView>();

            // Binds Factory to a pool that starts with two instances of the loaded prefab, grouped
            // under a transform named after it.
            container
                .BindFactory<WorldSpaceUiMarkerProtocol, UIWorldSpaceMarkerCellView, Factory>().FromPoolableMemoryPool<
                    WorldSpaceUiMarkerProtocol, UIWorldSpaceMarkerCellView, Pool>(poolBinder =>
                    poolBinder.WithInitialSize(2).FromComponentInNewPrefab(instance)
                        .UnderTransformGroup(objectName));
        }
    }
}
