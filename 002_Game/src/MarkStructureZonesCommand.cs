/*
 * Places a border frame for every fixed position in every lock map model, whether prebuilt or not.
 * Each frame is instantiated from the "installation_border_frame" prefab under the scene
 * container. It is centred on the footprint's view centre, sized to the rotated footprint and
 * labelled with the localized building name.
 */
using CommandService;
using EntityService;
using ModelService;
using UnityEngine;

namespace Game
{
    public class MarkStructureZonesCommand : Command
    {
        public override string Id => "MarkStructureZonesCommand";
        
        private readonly EntityStorage _entityStorage;
        private readonly IModelStorage _modelStorage;
        private readonly LocalizationService.ILocalization _localization;
        private readonly ICommandStorage _commandStorage;

        public MarkStructureZonesCommand(EntityStorage entityStorage, IModelStorage modelStorage, LocalizationService.ILocalization localization, ICommandStorage commandStorage)
        {
            _entityStorage = entityStorage;
            _modelStorage = modelStorage;
            _localization = localization;
            _commandStorage = commandStorage;
        }
        
        protected override void DoSync()
        {
            // Needs the GameResourcesStorageEntity that LoadGameResourcesCommand registers,
            // holding the frame prefab.
            GameObject startPositionFramePrefab = _entityStorage.GetSingleByType<GameResourcesStorageEntity>().GetPrefab("installation_border_frame");
            var lockMapModels = _modelStorage.GetAllItems<StructureLockMapModel>();
            var structureModelStorage = _modelStorage.GetStorage<StructureModel>();
            var defineGridCoordinates = _commandStorage.Get<DefineGridCoordinatesCommand>();
            var scene = _entityStorage.GetSingleByType<SceneLocationEntity>();
            var sceneContainer = scene.Container;
            foreach (var mapModel in lockMapModels)
            {
                string structureId = mapModel.Id;
                var structureModel = structureModelStorage.Get(structureId);
                
                foreach (var fixedPosition in mapModel.FixedPositions)
                {
                    GameObject startPositionFrame = Object.Instantiate(startPositionFramePrefab, sceneContainer);
                    startPositionFrame.transform.position = defineGridCoordinates.CalculateStructureViewCenter(structureId, fixedPosition.Orientation, scene, fixedPosition.GridPos);
                    // The model size is rotated by the orientation axes. For example, size (3,2)
                    // with xOrth (0,1) and yOrth (1,0) gives (2,3); a component turns negative
                    // when an axis points negative.
                    Vector2Int frameSize = structureModel.Size.x * fixedPosition.Orientation.GetXOrth() + structureModel.Size.y * fixedPosition.Orientation.GetYOrth();
                    
                    startPositionFrame.GetComponent<InstallationBorderFrame>().Show(frameSize, _localization.Get(LocalizationKeys.ToBuildingName(structureId)));
                }
            }
        }
    }
}
