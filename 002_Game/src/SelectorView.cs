/*
 * Draws a building selector made of pooled cell views and an orientation marker. OnSpawned
 * subscribes to the protocol's occupied cells, availability flag, orientation and despawn command.
 * Cell changes create or return SelectorCellView instances keyed by grid position and raise a
 * dirty flag. Update acts on that flag at most once per frame, re-centring the marker and
 * recolouring every cell. OnDespawned drops the subscriptions and cell views so the pool can reuse
 * the object.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Zenject;
using UniRx;
using Services;
using UnityEngine;

namespace Game
{

    public class SelectorView :
        MonoBehaviour,
        IPoolable<SelectorViewProtocol, IMemoryPool>
    {
        [SerializeField] private Transform _orientationMarker;


        /// <summary>
        /// Holds one view per grid position; AddCell overwrites an entry and RemoveCell looks one
        /// up by the same key.
        /// </summary>
        private readonly Dictionary<Vector2Int, SelectorCellView> _cellViews =
            new Dictionary<Vector2Int, SelectorCellView>();

        private SelectorViewProtocol _protocol;
        private IMemoryPool _pool;

        private bool _positionUpdateRequired = false;
        private Material _commonMaterial;
        private Material _blockedMaterial;

        /// <summary>
        /// Cleared rather than disposed on despawn, so the same instance can take new subscriptions
        /// on the next spawn.
        /// </summary>
        private CompositeDisposable _disposable = new CompositeDisposable();
        private SelectorCellView.Factory _cellsFactory;



        [Inject]
        public void Inject(SelectorCellView.Factory cellsFactory)
        {
            _cellsFactory = cellsFactory;
        }


        public void OnSpawned(SelectorViewProtocol protocol, IMemoryPool pool)
        {
            _protocol = protocol;
            _pool = pool;

            _protocol.IsBuildingAvailableProperty.Subscribe(buildingAvailable =>
            {
                _positionUpdateRequired = true;
                // With building available, free cells use the common material and blocked cells
                // the warning one. Without it, free cells get the warning material and blocked
                // cells the error one.
                _commonMaterial = buildingAvailable ? protocol.CommonMaterial : protocol.WarningMaterial;
                _blockedMaterial = buildingAvailable ? protocol.WarningMaterial : protocol.ErrorMaterial;
            }).AddTo(_disposable);
           
            _protocol.OccupiedCells.ObserveAdd().Subscribe(OnCellAdded).AddTo(_disposable);
            _protocol.OccupiedCells.ObserveRemove().Subscribe(OnCellRemoved).AddTo(_disposable);
            _protocol.OccupiedCells.ObserveReplace().Subscribe(OnCellReplaced).AddTo(_disposable);
            _protocol.OccupiedCells.ObserveReset().Subscribe(_ => OnCellsCleared()).AddTo(_disposable);

            _protocol.DespawnCommand.Subscribe(x => { Despawn(); })
                .AddTo(_disposable);

            _protocol.OrientationProperty.Subscribe(OnStructureOrientationChanged).AddTo(_disposable);

            // Clears the flag raised by the subscriptions above and places the marker now from the
            // current cell views.
            _positionUpdateRequired = false;
            UpdatePosition();
        }


        private void OnCellAdded(CollectionAddEvent<CellData> cell)
        {
            AddCell(cell.Value);
            _positionUpdateRequired = true;
        }


        private void OnCellRemoved(CollectionRemoveEvent<CellData> cell)
        {
            RemoveCell(cell.Value);
            _positionUpdateRequired = true;
        }


        private void OnCellReplaced(CollectionReplaceEvent<CellData> cell)
        {
            RemoveCell(cell.OldValue);
            AddCell(cell.NewValue);
            _positionUpdateRequired = true;
        }


        private void AddCell(CellData cell)
        {
            // A cell's material is chosen at creation, and the next Update that sees the dirty
            // flag repaints every cell anyway.
            _cellViews[cell.GridPos] = _cellsFactory.Create(new SelectorCellViewProtocol
            {
                Material = cell.IsBuildingAvailable ? _commonMaterial : _blockedMaterial,
                Parent = transform, 
                WorldPos = cell.WorldPos
            });
        }


        private void RemoveCell(CellData cell)
        {
            var pos = cell.GridPos;
            // Positions that are not stored are ignored, so removing an unknown cell does nothing.
            if (_cellViews.TryGetValue(pos, out var view))
            {
                view.Despawn();
                _cellViews.Remove(pos);
            }
        }


        private void OnCellsCleared()
        {
            foreach (var cell in _cellViews.Values)
                cell.Despawn();

            _cellViews.Clear();
            _positionUpdateRequired = true;
        }


        private void Update()
        {
            // Several changes in one frame raise the same flag, so the re-centre and recolour run
            // only once.
            if (_positionUpdateRequired)
            {
                _positionUpdateRequired = false;
                UpdatePosition();

                foreach (var cell in _protocol.OccupiedCells)
                    _cellViews[cell.GridPos].ChangeMaterial(cell.IsBuildingAvailable
                        ? _commonMaterial
                        : _blockedMaterial);
            }
        }


        private void UpdatePosition()
        {
            // Puts the marker at the centre of the bounding box of the cell positions on X and Z.
            // For example, cells at x 1 and 3 and z 2 and 4 give a marker at (2, 0, 3). With no
            // cells the extremes stay at float.MaxValue and float.MinValue, whose sum is zero, so
            // the marker goes to the origin.
            var minX = float.MaxValue;
            var maxX = float.MinValue;
            var minZ = float.MaxValue;
            var maxZ = float.MinValue;

            foreach (var cell in _cellViews.Values)
            {
                var pos = cell.transform.position;

                minX = Mathf.Min(pos.x, minX);
                maxX = Mathf.Max(pos.x, maxX);

                minZ = Mathf.Min(pos.z, minZ);
                maxZ = Mathf.Max(pos.z, maxZ);
            }

            _orientationMarker.position =
                0.5f * (new Vector3(minX, 0, minZ) + new Vector3(maxX, 0, maxZ));
        }


        private void Despawn()
        {
            // The null check makes despawn requests that arrive after OnDespawned do nothing.
            _pool?.Despawn(this);
        }


        private void OnStructureOrientationChanged(CellSide side)
        {
            _orientationMarker.rotation = side.ToRotation();
        }


        public void OnDespawned()
        {
            // Drops the subscriptions, returns every cell view to its pool and forgets the pool,
            // so a later Despawn call does nothing.
            _disposable.Clear();
            OnCellsCleared();
            _pool = null;
        }


        public static async UniTask InitPool(DiContainer container,
            IAssetProvider assetProvider)
        {
            // Loads the prefab by this id and binds a pooled factory with one preallocated
            // instance, grouped under a transform of the same name.
            var groupId = "SelectorView";
            var go = await assetProvider.Load<GameObject>(groupId);
            var instance = go.GetComponent<SelectorView>();
            container
                .BindFactory<SelectorViewProtocol, SelectorView, Factory>()
                .FromPoolableMemoryPool<SelectorViewProtocol, SelectorView, Pool>(
                    poolBinder =>
                        poolBinder
                            .WithInitialSize(1)
                            .FromComponentInNewPrefab(instance)
                            .UnderTransformGroup(groupId));
        }


        public class Factory : PlaceholderFactory<SelectorViewProtocol, SelectorView> { }

        public class Pool : MonoPoolableMemoryPool<SelectorViewProtocol, IMemoryPool, SelectorView> { }
    }

}
