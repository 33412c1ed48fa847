using Cysharp.Threading.Tasks;
using Services;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game
{
    /// <summary>
    /// Pooled worker row of the schedule: avatar, name, shift start, the add button and the
    /// container that holds the row's schedule cells.
    /// </summary>
    public class UIScheduleUnitInfo : MonoBehaviour, IPoolable<UIScheduleUnitInfoProtocol, IMemoryPool>
    {
        [SerializeField] private Image avatar;
        [SerializeField] private TextMeshProUGUI unitName;
        [SerializeField] private TextMeshProUGUI shiftStartTime;
        [SerializeField] private TextMeshProUGUI briefingText;
        [SerializeField] private Button addButton;
        [SerializeField] private RectTransform cellsContainer;

        private IMemoryPool _pool;

        public RectTransform CellsContainer => cellsContainer;
        public RectTransform AddButtonRect => addButton.GetComponent<RectTransform>();

        public void OnSpawned(UIScheduleUnitInfoProtocol protocol, IMemoryPool pool)
        {
            _pool = pool;
            transform.SetParent(protocol.Parent, false);

            avatar.sprite = protocol.Avatar;
            unitName.text = protocol.Name;
            // The shift start is shown as a clock hour, e.g. 8 gives "08:00".
            shiftStartTime.text = $"{protocol.ShiftStartTime % 24:00}:00";
            briefingText.text = protocol.BriefingText;

            // Removed in OnDespawned, so a reused row never fires an old worker's command.
            addButton.onClick.AddListener(() => protocol.AddStructureCommand.Execute());
            protocol.DisposeCommand.Subscribe(_ => Despawn()).AddTo(protocol.CompositeDisposable);
        }

        public void OnDespawned()
        {
            addButton.onClick.RemoveAllListeners();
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
            var prefab = await assetProvider.Load<GameObject>(nameof(UIScheduleUnitInfo));
            container.BindFactory<UIScheduleUnitInfoProtocol, UIScheduleUnitInfo, Factory>()
                .FromPoolableMemoryPool<UIScheduleUnitInfoProtocol, UIScheduleUnitInfo, Pool>(poolBinder => poolBinder
                    .WithInitialSize(4)
                    .FromComponentInNewPrefab(prefab)
                    .UnderTransformGroup(nameof(UIScheduleUnitInfo)));
        }

        public class Factory : PlaceholderFactory<UIScheduleUnitInfoProtocol, UIScheduleUnitInfo>
        {
        }

        public class Pool : MonoPoolableMemoryPool<UIScheduleUnitInfoProtocol, IMemoryPool, UIScheduleUnitInfo>
        {
        }
    }
}
