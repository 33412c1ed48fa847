/*
 * Pooled row with a resource icon and an amount, like QuestResourceView but with no name label.
 * InitPool loads the ResourceView prefab and binds a Zenject factory to a pool that starts with
 * four rows. OnSpawned stores the pool and fills the row, and UpdateValue rewrites the amount.
 * Dispose returns the row, whose OnDespawned then clears the pool reference.
 */
using System;
using Cysharp.Threading.Tasks;
using Services;
using TMPro;
using Zenject;
using UnityEngine;
using UnityEngine.UI;

namespace Game.QuestModule
{
    public class ResourceView : MonoBehaviour, IPoolable<ResourceViewProtocol, IMemoryPool>, IDisposable
    {
        [SerializeField] private Image resourceIcon;
        [SerializeField] private TextMeshProUGUI resourceValue;
        [SerializeField] private Button button;
        [SerializeField] private GameObject infoGameObject;
        [SerializeField] private TextMeshProUGUI infoText;
        [SerializeField] private UIResourceItemCellView itemCellView;

        private IMemoryPool _pool;

        public void OnDespawned()
        {
            _pool = null;
        }

        public async static UniTask InitPool(DiContainer container, IAssetProvider assetProvider)
        {
            var prefabGO = await assetProvider.Load<GameObject>("ResourceView");
            // The pool is built from the ResourceView component on the loaded prefab, so the
            // prefab must carry one.
            var prefab = prefabGO.GetComponent<ResourceView>();

            container
                .BindFactory<ResourceViewProtocol, ResourceView, Factory>()
                .FromPoolableMemoryPool<ResourceViewProtocol, ResourceView, Pool>(poolBinder =>
                    poolBinder
                        .WithInitialSize(4)
                        .FromComponentInNewPrefab(prefab)
                        .UnderTransformGroup(nameof(ResourceView)));
        }

        public void OnSpawned(ResourceViewProtocol protocol, IMemoryPool pool)
        {
            _pool = pool;
            resourceIcon.sprite = protocol.ResourceIcon;
            resourceValue.text = protocol.TotalResourceValue;

            // The cell view is optional here: a prefab without one still spawns and just gets no
            // resource id.
            if (itemCellView != null)
                itemCellView.SetResourceId(protocol.ResourceId);
        }

        public void UpdateValue(string value)
        {
            resourceValue.text = value;
        }

        public void Dispose()
        {
            // Call once per spawn; after despawn the pool reference is null.
            _pool.Despawn(this);
        }
        
        public class Factory : PlaceholderFactory<ResourceViewProtocol, ResourceView> { }
        public class Pool : MonoPoolableMemoryPool<ResourceViewProtocol, IMemoryPool, ResourceView> { }
    }
}
