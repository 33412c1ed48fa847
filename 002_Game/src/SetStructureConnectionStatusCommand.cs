/*
 * Adds a structure to the shared list of transporting structures and stores the returned handle on
 * the structure, so Disconnect can dispose it later.
 */
using CommandService;
using EntityService;
using Game.Systems;
using UniRx;

namespace Game
{
    public class SetStructureConnectionStatusCommand : Command
    {
        private readonly EntityStorage _entityStorage;

        public override string Id => "SetStructureConnectionStatusCommand";

        public SetStructureConnectionStatusCommand(EntityStorage entityStorage)
        {
            _entityStorage = entityStorage;
        }

        public void Connect(TransportingStructure structure)
        {
            EntitiesList<TransportingStructure> structures = _entityStorage.GetSingleByType<EntitiesList<TransportingStructure>>();
            structure.TransportationSubscription = structures.AddElement(structure);
        }

        public void Disconnect(TransportingStructure structure)
        {
            // Clearing the handle makes a repeated Disconnect, or one on a never-connected
            // structure, do nothing; TransportingStructure.Dispose disposes the same handle.
            if (structure.TransportationSubscription != null)
            {
                structure.TransportationSubscription.Dispose();
                structure.TransportationSubscription = null;
            }
        }
    }
}
