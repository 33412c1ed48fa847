/*
 * Keeps the building grid for the scene: its world start position, the container transform for
 * scene objects, the map of which occupant holds each cell and a command for announcing created
 * structures. Init centres a FieldSize grid on the world origin, creates the container at the grid
 * start, lays one floor quad and builds the walls. IsCellAvailableForBuilding tells whether a cell
 * is inside the buildable area and free; Occupy writes owners into OccupiedCells and
 * ClearOccupation removes only cells the given occupant still owns. ClearOccupation relies on the
 * coordinates command cached by Init.
 */
using System;
using System.Collections.Generic;
using CommandService;
using Cysharp.Threading.Tasks;
using EntityService;
using ModelService;
using Services;
using UniRx;
using UnityEngine;
using UnityEngine.Rendering;
using Zenject;

namespace Game
{
    /// <summary>
    /// Describes a connection target: the grid cell, whether it is an in or out connector, and the
    /// structure found there.
    /// </summary>
    public class ConnectData
    {
        public Vector2Int TargetGridPosition;
        public ConnectorInOutType InOutType;
        public SceneStructureEntity TargetStructure;
    }
    
    
    public partial class SceneLocationEntity : IInitializableEntity, IEntity
    {
        /// <summary>
        /// A fixed string, so every instance reports the same Guid.
        /// </summary>
        public string Guid { get => "SceneLocationEntity"; }
        public Transform Container;
        /// <summary>
        /// Set to FieldSize by Init and used as the exclusive upper bound in
        /// IsCellAvailableForBuilding.
        /// </summary>
        public Vector2Int GridBuildingLimit;

        

        public readonly Vector2 CellSize = new Vector2(2, 2); // В юнитах!
        
        /// <summary>
        /// One occupant per cell; a later Occupy of the same cell replaces the previous owner.
        /// </summary>
        public readonly Dictionary<Vector2Int, ICellOccupant> OccupiedCells = new Dictionary<Vector2Int, ICellOccupant>();

        public readonly ReactiveCommand<SceneStructureEntity> StructureCreated;

        public readonly EntityStats Stats = new EntityStats();

        public Vector3 GridStartPosition { get; private set; }


        /// <summary>
        /// Static and mutable, shared by every instance; Init reads it, so a change only takes
        /// effect for grids initialised afterwards.
        /// </summary>
        public static Vector2Int FieldSize = new Vector2Int(50, 50);

        private readonly IInstantiator _instantiator;
        private readonly IAssetProvider _assetProvider;
        private readonly IModelStorage _modelStorage;
        private readonly ICommandStorage _commandStorage;
        private readonly EntityStorage _entityStorage;

        private DefineGridCoordinatesCommand _coordinatesDefineCommand;
        private CompositeDisposable _compositeDisposable = new CompositeDisposable();

        public SceneLocationEntity(IInstantiator instantiator, IAssetProvider assetProvider, IModelStorage modelStorage, ICommandStorage commandStorage, EntityStorage entityStorage) {
            _instantiator = instantiator;
            _assetProvider = assetProvider;
            _modelStorage = modelStorage;
            _entityStorage = entityStorage;
            _commandStorage = commandStorage;
            StructureCreated = new ReactiveCommand<SceneStructureEntity>().AddTo(_compositeDisposable);
        }
        
        public async void Init() {
            GridBuildingLimit = new Vector2Int(FieldSize.x , FieldSize.y);

            // With 50 cells of 2 units this is -49 on both x and z, so cell centres 2 units apart
            // run from -49 to 49 and the grid is centred on the world origin.
            GridStartPosition = new Vector3(-(FieldSize.x - 1) * CellSize.x * 0.5f, 0f, -(FieldSize.y - 1) * CellSize.y * 0.5f);

            // Cached here and used by ConstructTiledFloor and ClearOccupation, so these need Init
            // to have run.
            _coordinatesDefineCommand = _commandStorage.Get<DefineGridCoordinatesCommand>();

            Container = new GameObject("scene").transform;
            Container.transform.position = GridStartPosition;
            
            ConstructSingleFloor();
            
            ConstructWalls();
        }

        /// <summary>
        /// Instantiates one floor tile per cell, 2500 for a 50 by 50 field, each scaled by 2 to
        /// match the cell size and named after its cell.
        /// </summary>
        private async UniTask ConstructTiledFloor() {
            var cellGo = await _assetProvider.Load<GameObject>("floor_tile");

            var cellScale = 2 * Vector3.one;

            for (var x = 0; x  < FieldSize.x; x++) {
                for (var y = 0; y  < FieldSize.y; y++) {
                    var cellPos = new Vector2Int(x, y);
                    var pos = _coordinatesDefineCommand.GridToWorldPosition(this, cellPos);
                    var cell = UnityEngine.Object.Instantiate(cellGo, Container);
                    cell.transform.localScale = cellScale;
                    cell.transform.position = pos;
                    cell.name = $"tile {cellPos}";
                }            
            }
        }

        /// <summary>
        /// Covers the grid with a single unlit-shadow quad instead of tiles: its scale is (50 + 1)
        /// * 2 = 102 units per side, one cell wider than the 100-unit grid, rotated 90 degrees on x
        /// to lie flat and placed at the world origin, the grid's centre.
        /// </summary>
        private void ConstructSingleFloor() {
            var item = GameObject.CreatePrimitive(PrimitiveType.Quad);
            item.transform.localScale = new Vector3((FieldSize.x + 1) * 2, (FieldSize.y + 1) * 2, 1);
            item.transform.rotation = Quaternion.Euler(90, 0, 0);
            // worldPositionStays is true, so the world position set next is the one that counts,
            // not one relative to the container.
            item.transform.SetParent(Container, true);
            item.transform.position = Vector3.zero;

            var gameResourcesStorageEntity = _entityStorage.GetSingleByType<GameResourcesStorageEntity>();
            
            var render = item.GetComponent<Renderer>();
            render.sharedMaterial = gameResourcesStorageEntity.GetMaterial("floor_material");
            render.shadowCastingMode = ShadowCastingMode.Off;

        }

        /// <summary>
        /// Row and column 0 and anything at or above GridBuildingLimit are excluded, so with a 50
        /// by 50 field only 1 to 49 on each axis can be built on: (0, 5) and (50, 1) are rejected,
        /// (49, 49) is accepted if free.
        /// </summary>
        public bool IsCellAvailableForBuilding(Vector2Int cellPos) {
            return cellPos.x > 0 && cellPos.y > 0
                && cellPos.x < GridBuildingLimit.x
                && cellPos.y < GridBuildingLimit.y
                && !OccupiedCells.ContainsKey(cellPos);
        }

        public void Dispose() {
            StructureCreated.Dispose();
            UnityEngine.Object.Destroy(Container.gameObject);
        }

        /// <summary>
        /// Recomputes the occupant's cells from its occupation mask and removes a cell only if this
        /// same occupant reference still owns it, so a cell taken over by another occupant keeps
        /// its new owner.
        /// </summary>
        public void ClearOccupation(ICellOccupant occupant) {
            var cells = _coordinatesDefineCommand.ProjectStructureOccupationMask(occupant);
            if (cells.Count == 1) {
                if (OccupiedCells.TryGetValue(cells[0], out var owner) && owner == occupant) {
                    OccupiedCells.Remove(cells[0]);
                }
            }
            else {
                foreach (var cellPos in cells) {
                    if (OccupiedCells.TryGetValue(cellPos, out var owner) && owner == occupant) {
                        OccupiedCells.Remove(cellPos);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the owner without checking availability or previous owners; callers check cells
        /// with IsCellAvailableForBuilding first if overwriting is not wanted.
        /// </summary>
        public void Occupy(ICellOccupant occupant, IList<Vector2Int> cellsList) {
            if (cellsList.Count == 1) {
                OccupiedCells[cellsList[0]] = occupant;
            } else {
                foreach (var cell in cellsList) {
                    OccupiedCells[cell] = occupant;
                }
            }
        }
    }
}
