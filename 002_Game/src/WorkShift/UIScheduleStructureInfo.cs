/*
 * Shows one selector entry from a protocol that its caller fills: OnSpawned copies the protocol's
 * sprite, color, texts and marks into the widgets and parents the entry. The button runs the
 * protocol's ClickCommand, and executing the protocol's DisposeCommand sends the entry back to its
 * pool. InitPool has to finish, since it awaits the prefab, before the Factory can create entries.
 */
using Cysharp.Threading.Tasks;
using Services;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.WorkShift
{
    /// <summary>
    /// Pooled entry of the structure selector: a structure that can be added to a worker's
    /// schedule, with the hours it would take. It can be clicked only when it can be added.
    /// </summary>
    public class UIScheduleStructureInfo : MonoBehaviour, IPoolable<UIScheduleStructureInfoProtocol, IMemoryPool>
    {
        [SerializeField] private Image structureImage;
        [SerializeField] private Image colorImage;
        [SerializeField] private TextMeshProUGUI structureName;
        [SerializeField] private TextMeshProUGUI timeText;
        [SerializeField] private TextMeshProUGUI cellsCountText;
        [SerializeField] private GameObject workerMark;
        [SerializeField] private GameObject intersectionMark;
        [SerializeField] private Button button;

        private IMemoryPool _pool;

        public void OnSpawned(UIScheduleStructureInfoProtocol protocol, IMemoryPool pool)
        {
            _pool = pool;
            // Passing false keeps the prefab's local layout instead of its world position.
            transform.SetParent(protocol.Parent, false);

            structureImage.sprite = protocol.StructureSprite;
            colorImage.color = protocol.Color;
            structureName.text = protocol.Name;
            timeText.text = protocol.Time;
            cellsCountText.text = protocol.CellsCount.ToString();
            workerMark.SetActive(protocol.HasWorker);
            intersectionMark.SetActive(protocol.HasIntersection);

            // A disabled button takes no clicks, though the listener below is still added.
            button.interactable = protocol.CanAdd;
            // The listener captures this protocol; OnDespawned removes it so a reused entry never
            // runs an earlier click.
            button.onClick.AddListener(() => protocol.ClickCommand.Execute());
            // This subscription lives in the protocol's composite, so clearing that composite also
            // ends it.
            protocol.DisposeCommand.Subscribe(_ => Despawn()).AddTo(protocol.CompositeDisposable);
        }

        public void OnDespawned()
        {
            button.onClick.RemoveAllListeners();
            _pool = null;
        }

        /// <summary>
        /// Valid only while spawned.
        /// </summary>
        public void Despawn()
        {
            _pool.Despawn(this);
        }

        public static async UniTask InitPool(DiContainer container, IAssetProvider assetProvider)
        {
            // The class name is the asset key; the binding below exists only once this load
            // completes.
            var prefab = await assetProvider.Load<GameObject>(nameof(UIScheduleStructureInfo));
            container.BindFactory<UIScheduleStructureInfoProtocol, UIScheduleStructureInfo, Factory>()
                .FromPoolableMemoryPool<UIScheduleStructureInfoProtocol, UIScheduleStructureInfo, Pool>(poolBinder => poolBinder
                    .WithInitialSize(4)
                    .FromComponentInNewPrefab(prefab)
                    .UnderTransformGroup(nameof(UIScheduleStructureInfo)));
        }

        public class Factory : PlaceholderFactory<UIScheduleStructureInfoProtocol, UIScheduleStructureInfo>
        {
        }

        public class Pool : MonoPoolableMemoryPool<UIScheduleStructureInfoProtocol, IMemoryPool, UIScheduleStructureInfo>
        {
        }
    }
}
