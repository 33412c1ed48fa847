/*
 * A pooled, clickable structure view. Each spawn takes a protocol that sets its scale, parent,
 * position and material and supplies its commands. Pointer click, enter and exit events are
 * forwarded to those commands, and the protocol's DespawnCommand returns the view to its pool.
 * Instances come from a pool of six made from a loaded prefab.
 */
using Cysharp.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Services;

namespace Game
{

    public class StructureView :
        MonoBehaviour,
        IPoolable<StructureViewProtocol, IMemoryPool>,
        IPointerClickHandler,
        IPointerEnterHandler,
        IPointerExitHandler
    {
        [SerializeField] private MeshRenderer meshRenderer;

        private StructureViewProtocol _protocol;
        private IMemoryPool _pool;
        private CompositeDisposable _disposable;


        public void OnSpawned(StructureViewProtocol protocol, IMemoryPool pool)
        {
            _protocol = protocol;
            _pool = pool;
            // A fresh container is needed on each spawn because Despawn disposes the previous one,
            // and a disposed CompositeDisposable disposes anything added to it at once.
            _disposable = new CompositeDisposable();

            transform.localScale = _protocol.Scale;
            // SetParent here keeps the current world position, rotation and scale, and adjusts the
            // local values to the new parent.
            transform.SetParent(_protocol.Parent);
            transform.position = _protocol.Position;

            meshRenderer.material = _protocol.Material;
            
            _protocol.DespawnCommand.Subscribe(x =>
                {
                    Despawn();
                })
                .AddTo(_disposable);
        }


        private void Despawn()
        {
            // Disposing first detaches this view from DespawnCommand before the pool takes it
            // back.
            _disposable.Dispose();
            _pool.Despawn(this);
        }


        public void OnDespawned()
        {
        }


        public void OnPointerClick(PointerEventData eventData)
        {
            // Pointer events reach these handlers only when the scene's EventSystem raycasts hit
            // this object.
            _protocol.OnClickCommand.Execute();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _protocol.OnPointerEnterCommand.Execute();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _protocol.OnPointerExitCommand.Execute();
        }


        public static async UniTask InitPool(DiContainer container,
            IAssetProvider assetProvider)
        {
            string groupId = "StructureView";
            var go = await assetProvider.Load<GameObject>(groupId);
            
            var instance = go.GetComponent<StructureView>();
            container
                .BindFactory<StructureViewProtocol, StructureView, Factory>()
                .FromPoolableMemoryPool<StructureViewProtocol, StructureView, Pool>(
                    poolBinder =>
                        poolBinder
                            .WithInitialSize(6)
                            .FromComponentInNewPrefab(instance)
                            .UnderTransformGroup(groupId));
        }


        public class Factory : PlaceholderFactory<StructureViewProtocol, StructureView> { }

        public class Pool : MonoPoolableMemoryPool<StructureViewProtocol, IMemoryPool, StructureView> { }
    }

}
