/*
 * Shows a sprite above a unit in a container that can hide itself. In timed mode, a DOTween
 * sequence hides the container after 3 seconds. In constant mode it stays visible.
 */
using DG.Tweening;
using EntityService;
using Game.Utils.MonoState.Core;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.Units
{
    public class UnitActionView : MonoBehaviour
    {
        [SerializeField] private MonoStateGroup monoStateGroup;

        [SerializeField] private GameObject container;
        [SerializeField] private Image image;

        private Camera _camera;
        private Sequence _sequence;

        [Inject]
        public void Construct(EntityStorage entityStorage)
        {
            _camera = entityStorage.GetSingleByType<CameraEntity>().Camera;
        }

        public void SetImage(Sprite sprite, bool constantly)
        {
            // Kill(true) completes the old sequence, and completing it runs the old hide callback.
            // That is why the container is activated only after this line, or the new image would
            // be hidden at once.
            _sequence?.Kill(true);
            image.sprite = sprite;
            container.gameObject.SetActive(true);

            if (constantly) return;
            _sequence = DOTween.Sequence();
            _sequence.AppendInterval(3);
            _sequence.AppendCallback(() => container.gameObject.SetActive(false));
        }

        private void OnDisable()
        {
            // Completing on disable runs the hide callback, so the container starts hidden when
            // the view is enabled again.
            _sequence?.Kill(true);
        }
    }
}
