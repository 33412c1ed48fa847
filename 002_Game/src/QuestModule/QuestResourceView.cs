/*
 * Pooled row that shows one resource's icon, amount text and name, for quest tasks and rewards.
 * InitPool loads the prefab, takes its QuestResourceView component and binds a Zenject factory to
 * a pool that starts with four rows under one transform group. OnSpawned stores the pool and fills
 * the row from the protocol. UpdateValue rewrites only the amount. Dispose returns the row to the
 * pool, after which OnDespawned clears the pool reference.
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
    public class QuestResourceView : MonoBehaviour, IPoolable<ResourceViewProtocol, IMemoryPool>, IDisposable
    {
        [SerializeField] private Image resourceIcon;
        [SerializeField] private TextMeshProUGUI resourceValue;
        [SerializeField] private Button button;
        [SerializeField] private GameObject infoGameObject;
        [SerializeField] private TextMeshProUGUI infoText;
        [SerializeField] private TextMeshProUGUI name;
        [SerializeField] private UIResourceItemCellView itemCellView;

        private IMemoryPool _pool;

        public void OnDespawned()
        {
            _pool = null;
        }

        public async static UniTask InitPool(DiContainer container, IAssetProvider assetProvider)
        {
            var prefabGO = await assetProvider.Load<GameObject>("QuestResourceView");
            // The pool is built from this component on the loaded prefab, so the prefab must carry
            // a QuestResourceView.
            var prefab = prefabGO.GetComponent<QuestResourceView>();

            container
                .BindFactory<ResourceViewProtocol, QuestResourceView, Factory>()
                .FromPoolableMemoryPool<ResourceViewProtocol, QuestResourceView, Pool>(poolBinder =>
                    poolBinder
                        .WithInitialSize(4)
                        .FromComponentInNewPrefab(prefab)
                        .UnderTransformGroup(nameof(QuestResourceView)));
        }

        public void OnSpawned(ResourceViewProtocol protocol, IMemoryPool pool)
        {
            _pool = pool;
            resourceIcon.sprite = protocol.ResourceIcon;
            resourceValue.text = protocol.TotalResourceValue;
            name.text = protocol.Name;
            // Used without a null check, so every prefab for this row needs the cell view
            // assigned.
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
        
        public class Factory : PlaceholderFactory<ResourceViewProtocol, QuestResourceView> { }
        public class Pool : MonoPoolableMemoryPool<ResourceViewProtocol, IMemoryPool, QuestResourceView> { }
    }
}
