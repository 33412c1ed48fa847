/*
 * Shows placement aids while a structure is selected for construction: a highlight zone at each
 * fixed position listed in its lock map and, when the structure has a connector port type, zone
 * highlights in front of connectors of that type, resource icons on them, and blocked signs on
 * connectors of any other type. Construction-position zones and connector markers live in two
 * separate CompositeDisposables, so a selection change or build mode being switched off disposes
 * them, while a constructed-building message redraws only the connector markers for the remembered
 * port type. Init resolves the materials, sprites, commands and entities the handlers use, so it
 * has to run before any highlighting.
 */
using CommandService;
using EntityService;
using Game.UI;
using InteractorService;
using ModelService;
using Services;
using UniRx;
using UnityEngine;

namespace Game {
    public class HighlightsInteractor : Interactor {
        private readonly ICommandStorage _commandStorage;
        private readonly EntityStorage _entityStorage;
        private readonly ZoneHighlightCellView.Factory _highlightZonesFactory;
        private readonly IItemModelStorage<StructureLockMapModel> _lockModels;
        private readonly IItemModelStorage<StructureModel> _structureModels;
        private readonly ISpriteAssetManager _spriteManager;

        /// <summary>
        /// Shared by both the blocked-port signs and the resource signs, so both kinds of marker
        /// resize the same way between these size and distance bounds.
        /// </summary>
        private static readonly MarkerResizeSettings _blockMarkerResizeSettings = new MarkerResizeSettings {
            MinMarkerSize = new Vector2(50, 50),
            MaxMarkerSize = new Vector2(200, 200),
            MinMarkerDistance = 5,
            MaxMarkerDistance = 30,
        };

        /// <summary>
        /// Holds the construction-position zones of the current selection and is cleared on every
        /// selection change.
        /// </summary>
        private CompositeDisposable _selectionDisposable;
        private DefineGridCoordinatesCommand _definePositionCommand;
        private ShowWorldSpaceUiMarkerCommand _showMarkerCommand;
        private SceneLocationEntity _sceneLocationEntity;

        /// <summary>
        /// Holds every connector marker and zone, kept apart from the selection zones so
        /// OnBuildingConstructed can redraw connectors without touching them.
        /// </summary>
        private CompositeDisposable _connectorsHighlightDisposable;
        /// <summary>
        /// Remembers whether connector highlights are showing and for which port type; reset to
        /// default (inactive) by ClearSubscriptions.
        /// </summary>
        private ConnectorsHighlightStatus _connectorsHighlightStatus;
        
        private Sprite _blockSprite;
        private Sprite _resourceBackgroundSprite;

        private Material _constructionZoneHighlightMaterial;
        private Material _receivePortHighlightMaterial;
        private Material _sendingPortHighlightMaterial;

        /// <summary>
        /// Serves as the Y scale of the zone highlights, the lift of marker positions above the
        /// grid and the height passed for blocked signs.
        /// </summary>
        private const float SignHeight = 0.5f;
        private const float ResourceSignIconSizeCf = 0.85f;

        public HighlightsInteractor(EntityStorage entityStorage, ZoneHighlightCellView.Factory highlightZonesFactory, IModelStorage modelStorage, ICommandStorage commandStorage, ISpriteAssetManager spriteManager) {
            _entityStorage = entityStorage;
            _highlightZonesFactory = highlightZonesFactory;
            _commandStorage = commandStorage;
            _spriteManager = spriteManager;
            _lockModels = modelStorage.GetStorage<StructureLockMapModel>();
            _structureModels = modelStorage.GetStorage<StructureModel>();
        }

        public override void Init() {
            base.Init();
            
            var resources = _entityStorage.GetSingleByType<GameResourcesStorageEntity>();
            _constructionZoneHighlightMaterial = resources.GetMaterial("construct_zone_highlight_material");
            _receivePortHighlightMaterial = resources.GetMaterial("receiving_port_highlight_material");
            _sendingPortHighlightMaterial = resources.GetMaterial("sending_port_highlight_material");

            var constructionSelectionEntity = _entityStorage.GetSingleByType<IConstructionSelectionEntity>();
            _sceneLocationEntity = _entityStorage.GetSingleByType<SceneLocationEntity>();
            _definePositionCommand = _commandStorage.Get<DefineGridCoordinatesCommand>();
            // Both child disposables are added to the interactor's own CompositeDisposable, so
            // disposing the interactor disposes them, while each can still be cleared on its own.
            _selectionDisposable = new CompositeDisposable().AddTo(CompositeDisposable);
            _connectorsHighlightDisposable = new CompositeDisposable().AddTo(CompositeDisposable);

            _blockSprite = _spriteManager.GetSprite("port_blocked_sign");
            _resourceBackgroundSprite = _spriteManager.GetSprite("resource_background_sign");
            _showMarkerCommand = _commandStorage.Get<ShowWorldSpaceUiMarkerCommand>();

            constructionSelectionEntity.SelectedStructureIdProperty
                .Subscribe(OnConstructionBuildingSelected)
                .AddTo(CompositeDisposable);

            MessageBroker.Default.Receive<BuildingConstructedMessage>()
                .Subscribe(OnBuildingConstructed)
                .AddTo(CompositeDisposable);

            // Turning build mode off removes all highlights and stops connector redraws on
            // construction.
            _entityStorage
                .GetSingleByType<GameplayEntity>().SetBuildModeOffCommand
                .Subscribe(_ => ClearSubscriptions())
                .AddTo(CompositeDisposable);
        }

        /// <summary>
        /// UniRx Clear disposes the contained items but leaves the CompositeDisposable usable for
        /// the next selection; resetting the status makes IsActive false.
        /// </summary>
        private void ClearSubscriptions() {
            _selectionDisposable.Clear();
            _connectorsHighlightDisposable.Clear();
            _connectorsHighlightStatus = default;
        }

        private void OnConstructionBuildingSelected(string buildingId) {
            // Cleared before validation, so an empty or unknown id leaves nothing highlighted.
            ClearSubscriptions();

            if (string.IsNullOrEmpty(buildingId) 
            || !_structureModels.HasKey(buildingId)) {
                return;
            }
            
            // The two checks are independent: a structure with both a lock map and a connector
            // type gets both kinds of highlight.
            if (_lockModels.HasKey(buildingId)) {
                HighlightConstructionPositions(buildingId);
            }
            
            if (StructureHelper.TryGetStructureConnectorType(buildingId, out PortType portType)) {
                HighlightConnectors(portType);
            }
        }

        private void HighlightConstructionPositions(string structureId) {
            var lockInfo = _lockModels.Get(structureId);
            var size = _structureModels.Get(structureId).Size;
            // Size is in cells and a cell is 2 units wide, so a size of (2, 3) gives a zone scale
            // of (4, 0.5, 6).
            Vector3 scale = new Vector3(size.x * 2f, SignHeight, size.y * 2f);
            foreach (var lockPosition in lockInfo.FixedPositions) {
                var pos = _definePositionCommand.CalculateStructureViewCenter(
                    structureId,
                    lockPosition.Orientation,
                    _sceneLocationEntity,
                    lockPosition.GridPos);
                _highlightZonesFactory.Create(
                    new ZoneHighlightProtocol {
                        CenterPos = pos,
                        Scale = scale,
                        Material = _constructionZoneHighlightMaterial,
                    }).AddTo(_selectionDisposable);
            }
        }

        private void HighlightConnectors(PortType portType) {
            // Stored before drawing so a later BuildingConstructedMessage can redraw for the same
            // port type.
            _connectorsHighlightStatus = new ConnectorsHighlightStatus {
                PortType = portType,
                IsActive = true
            };
            // One cell's footprint: 2 by 2 units.
            var scale = new Vector3(2f, SignHeight, 2f);
            var gridService = _commandStorage.Get<DefineGridCoordinatesCommand>();
            var connectors = _entityStorage.GetSingleByType<ConnectorsMapEntity>().GetConnectorsMap();
            foreach (var pair in connectors) {
                var connectorInfo = pair.Value;
                // Connectors of another port type get only a blocked sign on their edge, with no
                // zone or resource icon.
                if (connectorInfo.Config.PortType != portType) {
                    var markerPosition = GetConnectorMarkerPosition(pair.Key, connectorInfo.Orientation);
                    _showMarkerCommand.ShowSignAtPoint(markerPosition, _blockSprite, _blockMarkerResizeSettings, SignHeight)
                        .AddTo(_connectorsHighlightDisposable);
                    continue;
                }

                HighlightConnectorResource(pair.Key, pair.Value);

                // In uses the receiving material, Out the sending material; any other connection
                // type falls back to the construction-zone material.
                Material mat = connectorInfo.ConnectionType switch {
                    PortConnectionType.In => _receivePortHighlightMaterial,
                    PortConnectionType.Out => _sendingPortHighlightMaterial,
                    _ => _constructionZoneHighlightMaterial,
                };

                // The zone sits on the neighbouring cell the connector faces; for a connector at
                // (10, 4) whose orientation gives (0, 1), the zone is centred on cell (10, 5).
                _highlightZonesFactory.Create(
                    new ZoneHighlightProtocol {
                        CenterPos = gridService.GridToWorldPosition(
                            pair.Key + connectorInfo.Orientation.ToVector2Int()),
                        Scale = scale,
                        Material = mat,
                    }).AddTo(_connectorsHighlightDisposable);
            }
        }

        /// <summary>
        /// Redraws only while connector highlights are showing; old markers are disposed first so
        /// the redraw, which reads the connector map again, does not stack duplicates.
        /// </summary>
        private void OnBuildingConstructed(BuildingConstructedMessage msg) {
            if (_connectorsHighlightStatus.IsActive) {
                ConnectorsHighlightStatus statusCopy = _connectorsHighlightStatus;
                _connectorsHighlightDisposable.Clear();
                HighlightConnectors(statusCopy.PortType);
            }
        }

        /// <summary>
        /// Connectors with no ResourceId get no icon; otherwise the icon is looked up by the key
        /// derived from the resource id and shown on a background sign.
        /// </summary>
        private void HighlightConnectorResource(Vector2Int gridPos, ConnectorsMapEntity.ConnectorInfo connectorInfo) {
            if (string.IsNullOrEmpty(connectorInfo.ResourceId)) return;

            var markerPosition = GetConnectorMarkerPosition(gridPos, connectorInfo.Orientation);
            var resourceIcon = _spriteManager.GetSprite(SpriteKeys.ToResourceIconKey(connectorInfo.ResourceId));

            _showMarkerCommand.ShowComplexSignAtPoint(
                    markerPosition, resourceIcon, _resourceBackgroundSprite, ResourceSignIconSizeCf, _blockMarkerResizeSettings)
                .AddTo(_connectorsHighlightDisposable);
        }

        /// <summary>
        /// Puts the marker half a cell toward the connector's side, on the cell edge: for grid (3,
        /// 7) and an orientation vector of (1, 0, 0), the grid point is (3.5, 7), then lifted by
        /// SignHeight.
        /// </summary>
        private Vector3 GetConnectorMarkerPosition(Vector2Int gridPos, CellSide orientation) {
            Vector3 orientationVector = 0.5f * orientation.ToVector();
            var worldPos = _definePositionCommand.GridToWorldPosition(
                new Vector2(gridPos.x + orientationVector.x, gridPos.y + orientationVector.y));
            return worldPos + SignHeight * Vector3.up;
        }

        private struct ConnectorsHighlightStatus {
            public bool IsActive;
            public PortType PortType;
        }
    }
}
