/*
 * Demonstrates drawing a line between two world points. The hand window plays a swipe between
 * their screen projections, and a scaling arrow prefab is spawned across the segment. Init starts
 * the asset load without awaiting it. Dispose hides the window and marks the instance disposed, so
 * a load that finishes later spawns nothing. Destroying the arrow is registered on the
 * interactor's CompositeDisposable.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Zenject;

namespace Game.Tutorial
{
    public class ConstructionLineTutorialInteractor : InteractorService.Interactor
    {
        public struct DirectInjectProtocol
        {
            public Vector3 StartPos;
            public Vector3 EndPos;
        }

        private readonly UIService.IUIService _uiService;
        private readonly Vector3 _startPos;
        private readonly Vector3 _endPos;
        private readonly Services.IAssetProvider _assetProvider;
        private readonly EntityService.EntityStorage _entityStorage;
        /// <summary>
        /// Set only in Dispose; it guards repeat disposal and the pending arrow load.
        /// </summary>
        private bool _isDisposed;

        private Tween _effectTween;

        public ConstructionLineTutorialInteractor(
            UIService.IUIService uiService,
            Services.IAssetProvider assetProvider,
            EntityService.EntityStorage entityStorage,
            DirectInjectProtocol directInjectProtocol)
        {
            _uiService = uiService;
            _assetProvider = assetProvider;
            _entityStorage = entityStorage;
            _startPos = directInjectProtocol.StartPos;
            _endPos = directInjectProtocol.EndPos;
        }

        public override void Init()
        {
            base.Init();
            UITutorialHandWindow tutorialHandWindow = _uiService.Show<UITutorialHandWindow>();
            Camera camera = _entityStorage.GetSingleByType<CameraEntity>().Camera;
            // Both ends are projected once, so camera moves after Init do not shift the swipe.
            Vector3 arrowStartPos = camera.WorldToScreenPoint(_startPos);
            Vector3 arrowEndPos =camera.WorldToScreenPoint(_endPos);
            tutorialHandWindow.ShowSwapAction(arrowStartPos, arrowEndPos);
    
            // Fire-and-forget: Init returns before the prefab is loaded.
            LoadAndSetArrow().Forget();
        }

        public override void Dispose()
        {
            // Makes Dispose idempotent, so the window is hidden only once.
            if (_isDisposed) return;
            _isDisposed = true;
            _uiService.Hide<UITutorialHandWindow>();
            base.Dispose();
            _effectTween.Kill();
        }

        private async UniTask LoadAndSetArrow()
        {
            GameObject arrowPrefab = await _assetProvider.Load<GameObject>("scaling_arrow");
            // Disposal can happen during the await; returning here avoids creating an arrow nobody
            // would destroy.
            if (_isDisposed) return;
            ScalingArrow arrow = Object.Instantiate(arrowPrefab).GetComponent<ScalingArrow>();
            // The arrow sits at the midpoint, turned from its forward axis onto the segment, so it
            // extends half its length each way; e.g. from (0,0,0) to (4,0,0) gives centre (2,0,0)
            // and length 4.
            arrow.transform.position = Vector3.Lerp(_startPos, _endPos, 0.5f);
            // The look rotation is applied on top of the prefab's own starting rotation.
            arrow.transform.rotation = Quaternion.LookRotation(_endPos - _startPos, Vector3.up) * arrow.transform.rotation;
            arrow.SetArrowLength(Vector3.Distance(_startPos, _endPos));
            // The arrow is destroyed when the interactor's CompositeDisposable is disposed.
            Disposable.Create(() => Object.Destroy(arrow.gameObject)).AddTo(CompositeDisposable);
        }
    }
}
