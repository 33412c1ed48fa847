/*
 * Pooled bottom-menu button view created through a Zenject factory backed by a memory pool. On
 * spawn it subscribes to its protocol: IsSelected animates a switch between the select and
 * deselect styles, DisposeCommand returns the view to the pool, and button clicks forward to
 * ClickCommand. OnDespawned undoes the click listener and subscriptions, so a reused instance
 * starts clean. InitPool has to run before the factory is used, since it loads the prefab and
 * binds the factory and pool.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Services;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace Game
{
    public class UIBottomMenuButtonView : UIPoolItemView, IPoolable<UIBottomMenuButtonViewProtocol, IMemoryPool>
    {
        [Header("Common")]
        [SerializeField] private Button clickButton;
        [SerializeField] private Image iconImage;
        [SerializeField] private LayoutElement layoutElement;
        [SerializeField] private RectTransform textTransform;
        [SerializeField] private RectTransform iconTransform;
        [SerializeField] private Image lightBackground;
        [SerializeField] private Color lockedIconColor;
        [SerializeField] private Material lockedImageMaterial;
        [SerializeField] private GameObject overlayImage;

        [Header("Animation params")]
        [SerializeField] private float duration = 0.3f;
        [SerializeField] private Ease animationEase = Ease.InOutBack;

        /// <summary>
        /// Subscriptions of the current spawn only; cleared on both spawn and despawn.
        /// </summary>
        private readonly CompositeDisposable _compositeDisposable = new CompositeDisposable();

        /// <summary>
        /// True while _sequence is running, so a new style change kills the old animation instead
        /// of letting two tweens fight over the same properties.
        /// </summary>
        private bool _isPlaying;
        private Sequence _sequence;
        private IMemoryPool _pool;
        private UIBottomMenuButtonViewProtocol _protocol;
        
        public void OnSpawned(UIBottomMenuButtonViewProtocol protocol, IMemoryPool pool) {
            _compositeDisposable.Clear();

            _protocol = protocol;
            _pool = pool;
            
            _protocol.IsSelected.Subscribe(b => {
                ChangeStyle(b ? _protocol.SelectSettings : _protocol.DeselectSettings);
            }).AddTo(_compositeDisposable);
            // Despawning through the pool makes it call OnDespawned, which clears these
            // subscriptions.
            _protocol.DisposeCommand.Subscribe(unit => {
                _pool.Despawn(this);
            }).AddTo(_compositeDisposable);
            
            // Added on every spawn and removed in OnDespawned, so a pooled instance never collects
            // duplicate click listeners.
            clickButton.onClick.AddListener(OnClickButton);
        }

        private void OnClickButton() {
            _protocol.ClickCommand.Execute();
        }

        public void OnDespawned() {
            clickButton.onClick.RemoveListener(OnClickButton);
            _pool = null;
            _compositeDisposable.Clear();
        }

        /// <summary>
        /// All tweens are joined, so they run in parallel over the same duration and ease; sizes
        /// and positions are snapped to whole values.
        /// </summary>
        private void ChangeStyle(BottomMenuButtonStyle style) {
            if (_isPlaying) {
                _sequence.Kill();
            }
            _sequence = DOTween.Sequence();
            
            _isPlaying = true;
            
            _sequence.Join(layoutElement.DOMinSize(style.minLayoutSize, duration, true).SetEase(animationEase))
                .Join(iconTransform.DOAnchorPos(style.iconPosition, duration, true).SetEase(animationEase))
                .Join(iconTransform.DOSizeDelta(style.iconSize, duration, true).SetEase(animationEase))
                .Join(textTransform.DOSizeDelta(style.textSize, duration, true).SetEase(animationEase))
                .Join(textTransform.DOSizeDelta(style.textSize, duration, true).SetEase(animationEase))
                .Join(lightBackground.DOFade(style.lightBackgroundValue, duration).SetEase(animationEase))
                .OnComplete(() => {
                    _isPlaying = false;
                })
                .Play();
        }

        /// <summary>
        /// A locked button gets the locked colour and material and shows the overlay; unlocking
        /// restores white, no material and hides the overlay.
        /// </summary>
        private void SetLockStatus(bool isLocked) {
            iconImage.color = isLocked ? lockedIconColor : Color.white;
            iconImage.material = isLocked ? lockedImageMaterial : null;
            overlayImage.SetActive(isLocked);
        }
        
        public class Factory : PlaceholderFactory<UIBottomMenuButtonViewProtocol, UIBottomMenuButtonView>
        {
        }
        
        public class Pool : MonoPoolableMemoryPool<UIBottomMenuButtonViewProtocol, IMemoryPool, UIBottomMenuButtonView>
        {
        }

        /// <summary>
        /// The group id serves both as the asset key of the prefab and as the name of the transform
        /// group that pooled instances are placed under; six instances are created up front.
        /// </summary>
        public static async UniTask InitPool(DiContainer container, IAssetProvider assetProvider) {
            var groupId = "UIBottomMenuButtonView";
            var go = await assetProvider.Load<GameObject>(groupId);
            var instance = go.GetComponent<UIBottomMenuButtonView>();
            
            container.BindFactory<UIBottomMenuButtonViewProtocol, UIBottomMenuButtonView, Factory>()
                .FromPoolableMemoryPool<UIBottomMenuButtonViewProtocol, UIBottomMenuButtonView, Pool>(
                    poolBinder => poolBinder
                        .WithInitialSize(6)
                        .FromComponentInNewPrefab(instance)
                        .UnderTransformGroup(groupId));
        }
    }
}
