/*
 * Maps a raycast hit to the modular structure that owns the hit collider, using the registered
 * ColliderTableEntity keyed by collider instance id. It returns false with a null result while the
 * UiClicksDisableFlag is set.
 */
using CommandService;
using EntityService;
using UniRx;
using UnityEngine;

namespace Game
{
    public class DefineBuildingCommand : Command
    {
        public override string Id => "DefineBuildingCommand";
        private readonly EntityStorage _entityStorage;
        private bool _areClicksDisabled = false;
        
        public DefineBuildingCommand(EntityStorage entityStorage, Services.IFlagsManager flags)
        {
            _entityStorage = entityStorage;
            // The subscription keeps _areClicksDisabled equal to the flag's current value, so
            // TryDefineBuilding needs no flag lookup per call.
            flags.GetOrCreateFlagReactiveProperty<UiClicksDisableFlag>().Subscribe(x => _areClicksDisabled = x);
        }

        public bool TryDefineBuilding(RaycastHit hit, out ModularStructure structure)
        {
            if (_areClicksDisabled)
            {
                structure = null;
                return false;
            }
            var id = hit.colliderInstanceID;
            var colliderTableEntity = _entityStorage.GetSingleByType<ColliderTableEntity>();
            return colliderTableEntity.TryDefineStructure(id, out structure);
        }
    }
}
