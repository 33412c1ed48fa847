/*
 * Places a structure on the grid. It moves the transform to the footprint's view centre, stores
 * the zero-cell grid position, occupies the projected cells and then fires
 * OnStructureRepositionedCommand.
 */
using CommandService;
using EntityService;
using ModelService;
using UnityEngine;

namespace Game
{
    public class PositionStructureCommand : Command
    {
        public override string Id => "PositionStructureCommand";
        private readonly ICommandStorage _commandStorage;
        private readonly IItemModelStorage<StructureModel> _structureModels;
        
        public PositionStructureCommand(IModelStorage modelStorage, ICommandStorage commandStorage)
        {
            _commandStorage = commandStorage;
            _structureModels = modelStorage.GetStorage<StructureModel>();
        }
        
        /// <summary>
        /// Clears the old occupation first, so the old cells are freed before the new footprint is
        /// occupied.
        /// </summary>
        public void RepositionStructure(StructureEntity structure, SceneLocationEntity scene, Vector2Int newGridPos)
        {
            scene.ClearOccupation(structure);
            SetStructureInitialPosition(structure, scene, newGridPos);
        }

        public void SetStructureInitialPosition(StructureEntity structure, SceneLocationEntity scene, Vector2Int gridZeroPos)
        {
            var gridCoordinates = _commandStorage.Get<DefineGridCoordinatesCommand>();
            // The view centre uses structure.Size, while the occupation mask uses the model's Size
            // looked up by ModelId.
            structure.Transform.position = gridCoordinates.CalculateStructureViewCenter(structure.Size, scene, gridZeroPos, structure.Orientation);
            structure.GridPosition = gridZeroPos;
            
            var occupationMask = gridCoordinates.ProjectStructureOccupationMask(structure.ModelId, gridZeroPos, structure.Orientation);
            scene.Occupy(structure, occupationMask);
            
            structure.OnStructureRepositionedCommand.Execute();
        }
    }
}
