/*
 * Pooled on-screen marker that follows a world point and shows a sprite and a button whose clicks
 * go to the protocol's ClickCommand. The point comes from the protocol at spawn and can be moved
 * later with UpdatePosition, and LateUpdate projects it through the protocol's camera every frame.
 * When NeedAnimate is set the image blinks by fading its alpha in an endless loop; otherwise it
 * stays fully opaque. Despawn raises OnDisposeCommand before the view goes back to the pool.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Services;
using DG.Tweening;

namespace Game.Structures.UI
{
    public class UIUrgentView : MonoBehaviour, IPoolable<UrgentButtonProtocol, IMemoryPool>
    {
        [SerializeField] private GameObject container;
        [SerializeField] private Transform unitsContainer;
        [SerializeField] private Button button;
        [SerializeField] private Image image;
        /// <summary>
        /// World-space lift added to the tracked point, two units up by default, so the marker sits
        /// above it.
        /// </summary>
        [SerializeField] private Vector3 offset = new Vector3(0, 2, 0);
        [SerializeField] private float blinkDuration;

        private UrgentButtonProtocol _protocol;
        private IMemoryPool _pool;
        private Camera _camera;

        private Vector3 _position;
        private Tween _tween;

        public Transform UnitsContainer => unitsContainer.transform;

        public void OnDespawned()
        {
            _pool = null;
        }

        public void OnSpawned(UrgentButtonProtocol protocol, IMemoryPool pool)
        {
            _protocol = protocol;
            _pool = pool;
            _camera = protocol.Camera;

            button.onClick.AddListener(()=>protocol.ClickCommand.Execute());

            transform.SetParent(protocol.Parent, false);
            image.sprite = protocol.Sprite;
            _position = protocol.Position;
            // Stops any blink tween left over from this instance's previous use before a new one
            // may start.
            _tween.Kill();

            if (protocol.NeedAnimate)
            {
                StartErrorAnimation();
            }
            else
            {
                image.color = new Color(image.color.r, image.color.g, image.color.b, 1);
            }
        }

        public void UpdatePosition(Vector3 position)
        {
            _position = position;
        }

        void LateUpdate()
        {
            // This runs after every Update call, so a position changed earlier in the same frame
            // is used. Example: a tracked point of (5, 0, 3) plus the default offset gives (5, 2,
            // 3), which is then projected to screen coordinates.
            var position = _position + offset;
            var screenPosition = _camera.WorldToScreenPoint(position);
            transform.position = screenPosition;
        }

        private void StartErrorAnimation()
        {
            _tween.Kill();

            image.color = new Color(image.color.r, image.color.g, image.color.b, 1);

            // Fades the alpha to 0.3 over half of blinkDuration and back again forever, so one
            // full blink from 1 down to 0.3 and back takes blinkDuration. With a duration of 1
            // second, each direction takes 0.5 seconds.
            _tween = image.DOFade(0.3f, blinkDuration / 2).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        }

        public void ActivateUnitsContainer(bool value)
        {
            container.SetActive(value);
        }

        public void Despawn()
        {
            // Listeners of OnDisposeCommand run while the view is still spawned and its button is
            // still wired.
            _protocol.OnDisposeCommand.Execute();
            button.onClick.RemoveAllListeners();
            _pool.Despawn(this);
        }

        public static async UniTask InitPool(DiContainer container, IAssetProvider assetProvider)
        {
            var prefab = await assetProvider.Load<GameObject>("UIUrgentView");
            container.BindFactory<UrgentButtonProtocol, UIUrgentView, Factory>()
                .FromPoolableMemoryPool<UrgentButtonProtocol, UIUrgentView, Pool>(poolBinder => poolBinder
                    .WithInitialSize(4)
                    .FromComponentInNewPrefab(prefab)
                    .UnderTransformGroup("UIUrgentView"));
        }


        public class Factory : PlaceholderFactory<UrgentButtonProtocol, UIUrgentView>
        {
        }

        public class Pool : MonoPoolableMemoryPool<UrgentButtonProtocol, IMemoryPool, UIUrgentView>
        {
        }
    }
}
