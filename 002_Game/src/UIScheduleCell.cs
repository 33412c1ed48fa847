/*
 * Pooled schedule cell. OnSpawned parents the cell, colours it, sets its sprite and name, and
 * sizes it from the service hours. The remove button forwards to RemoveCommand, and DisposeCommand
 * returns the cell to the pool. OnDespawned drops the button listeners so that a reused cell
 * starts clean. InitPool must be awaited before the factory spawns any cell.
 */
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
    /// Pooled schedule cell: one structure's work in a worker row, as wide as its service hours.
    /// </summary>
    public class UIScheduleCell : MonoBehaviour, IPoolable<UIScheduleCellProtocol, IMemoryPool>
    {
        [SerializeField] private Image background;
        [SerializeField] private Image structureImage;
        [SerializeField] private TextMeshProUGUI structureName;
        [SerializeField] private Button removeButton;
        [SerializeField] private LayoutElement layoutElement;
        [SerializeField] private float hourWidth = 40f;

        private IMemoryPool _pool;

        public void OnSpawned(UIScheduleCellProtocol protocol, IMemoryPool pool)
        {
            _pool = pool;
            // Passing false keeps the prefab's local layout under the row.
            transform.SetParent(protocol.Parent, false);

            background.color = protocol.Color;
            structureImage.sprite = protocol.Sprite;
            structureName.text = protocol.StructureName;
            // With 40 per hour, a 5-hour service is 200 wide.
            layoutElement.minWidth = hourWidth * protocol.ServiceTime;

            // This lambda captures this spawn's protocol and cannot be removed on its own, which
            // is why OnDespawned removes all runtime listeners.
            removeButton.onClick.AddListener(() => protocol.RemoveCommand.Execute());
            // The subscription lives on the protocol's disposable; the cell never clears it
            // itself.
            protocol.DisposeCommand.Subscribe(_ => Despawn()).AddTo(protocol.CompositeDisposable);
        }

        public void OnDespawned()
        {
            // Removes every runtime listener on the button, including the lambda that holds the
            // old protocol.
            removeButton.onClick.RemoveAllListeners();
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
            var prefab = await assetProvider.Load<GameObject>(nameof(UIScheduleCell));
            // The pool starts with eight cells built from the prefab, which is loaded by the class
            // name.
            container.BindFactory<UIScheduleCellProtocol, UIScheduleCell, Factory>()
                .FromPoolableMemoryPool<UIScheduleCellProtocol, UIScheduleCell, Pool>(poolBinder => poolBinder
                    .WithInitialSize(8)
                    .FromComponentInNewPrefab(prefab)
                    .UnderTransformGroup(nameof(UIScheduleCell)));
        }

        public class Factory : PlaceholderFactory<UIScheduleCellProtocol, UIScheduleCell>
        {
        }

        public class Pool : MonoPoolableMemoryPool<UIScheduleCellProtocol, IMemoryPool, UIScheduleCell>
        {
        }
    }
}
