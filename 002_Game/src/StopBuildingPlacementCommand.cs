/*
 * Cancels building placement by resetting the selected structure id, unless the
 * construction-cancellation flag is set. A subscription made in the constructor caches the flag's
 * latest value.
 */
using CommandService;
using EntityService;
using UniRx;

namespace Game
{
    public class StopBuildingPlacementCommand : Command
    {
        public override string Id => nameof(StopBuildingPlacementCommand);

        private readonly EntityStorage _entityStorage;
        private bool _cancellationLocked = false;

        public StopBuildingPlacementCommand(Services.IFlagsManager flags, EntityStorage entityStorage)
        {
            _entityStorage = entityStorage;
            flags.GetOrCreateFlagReactiveProperty<BlockConstructionCancellationFlag>().Subscribe(x => _cancellationLocked = x);
        }
        
        protected override void DoSync()
        {
            if (_cancellationLocked) return;

            var selectionEntity = _entityStorage.GetSingleByType<IConstructionSelectionEntity>();

            // Force-notifies so that subscribers react even when the id already equals
            // "undefined".
            selectionEntity.SelectedStructureIdProperty.SetValueAndForceNotify("undefined");
        }
    }
}
