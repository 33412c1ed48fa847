/*
 * Registers each collider of a structure's view in the single collider table entity, so that a hit
 * on that collider leads back to the structure.
 */
using EntityService;
using UniRx;

namespace Game
{
    public class ClickColliderModule : StructureModuleBase
    {
        public ClickColliderModule(EntityStorage entityStorage, ModularStructure structure) : base(structure)
        {
            var clickableStructures = entityStorage.GetSingleByType<ColliderTableEntity>();


            var colliders = structure.StructureView.GetColliders();
            foreach (var collider in colliders)
            {
                // Colliders are keyed by instance id, and each returned disposable is bound to
                // this module's LifecycleObject, so it is disposed together with the module.
                clickableStructures.AddClickableStructure(structure, collider.GetInstanceID()).AddTo(LifecycleObject);
            }
        }
    }
}
