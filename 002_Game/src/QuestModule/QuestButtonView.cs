/*
 * Pooled button for the quest list. InitPool loads the prefab and binds a Zenject factory backed
 * by a memory pool that starts with four instances. OnSpawned sets the label, moves the button
 * under the given parent and routes clicks to the protocol's command. OnDespawned removes those
 * listeners, so a reused button fires only its new command. Dispose returns the button to its
 * pool.
 */
using System;
using Cysharp.Threading.Tasks;
using Services;
using TMPro;
using Zenject;
using UnityEngine;
using Game.Utils.MonoState.Core;
using UnityEngine.UI;

namespace Game.QuestModule
{
    public class QuestButtonView : MonoBehaviour, IPoolable<QuestButtonProtocol, IMemoryPool>, IDisposable
    {
        [SerializeField] private TextMeshProUGUI questName;
        [SerializeField] private Button button;
        [SerializeField] private MonoStateGroup monoStateGroup;
        
        private IMemoryPool _pool;

        public async static UniTask InitPool(DiContainer container, IAssetProvider assetProvider)
        {
            var prefab = await assetProvider.Load<GameObject>("QuestButtonView");
            container
                .BindFactory<QuestButtonProtocol, QuestButtonView, Factory>()
                .FromPoolableMemoryPool<QuestButtonProtocol, QuestButtonView, Pool>(poolBinder =>
                    poolBinder
                        .WithInitialSize(4)
                        .FromComponentInNewPrefab(prefab)
                        .UnderTransformGroup(nameof(QuestButtonView)));
        }

        public void OnSpawned(QuestButtonProtocol protocol, IMemoryPool pool)
        {
            questName.text = protocol.QuestName;
            // Passing false keeps the prefab's local layout under the new parent instead of its
            // world position.
            transform.SetParent(protocol.Parent, false);
            button.onClick.AddListener(() => protocol.ClickCommand.Execute());
            
            _pool = pool;
        }

        /// <summary>
        /// The state is an index into the MonoStateGroup; QuestSelectionWindowInteractor uses 0 for
        /// unselected and 1 for selected.
        /// </summary>
        public void SetSelected(int state)
        {
            monoStateGroup.State = state;
        }

        public void OnDespawned()
        {
            button.onClick.RemoveAllListeners();
            
            _pool = null;
        }

        public void Dispose()
        {
            // Call once per spawn: OnDespawned clears the pool reference.
            _pool.Despawn(this);
        }
        
        public class Factory : PlaceholderFactory<QuestButtonProtocol, QuestButtonView> { }
        public class Pool : MonoPoolableMemoryPool<QuestButtonProtocol, IMemoryPool, QuestButtonView> { }
    }
}
