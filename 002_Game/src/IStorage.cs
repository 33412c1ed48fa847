/*
 * Contract for storages that accept resource portions, reserve them and hand them out, with each
 * reserved portion identified by an integer ticket.
 */
namespace Game
{
    public interface IStorage
    {
        bool TryAddResource(ProductionResourcePortion portion, out ProductionResourcePortion residue, bool requiresFullReceive);

        bool TryAddResources(ProductionResourcePortion[] portions);
        bool TryReserveAnyResourceForSending(IResourcesFilter filter, out ReservedResourcesPortion reservedPortion);
        bool TryGetResources(ProductionResourcePortion[] portions);
        void OnReservedPortionGet(int ticket);
        void OnReservedPortionCancelled(int ticket);

        /// <summary>
        /// Stores the whole portion or nothing, because full receive is required and the residue is
        /// discarded. Being a default interface member, it can only be called through an IStorage
        /// reference.
        /// </summary>
        public bool TryAddResource(ProductionResourcePortion portion)
        {
            return TryAddResource(portion, out _, true);
        }

        public bool TryAddResource(string resourceType, int volume)
        {
            return TryAddResource(new ProductionResourcePortion { Type = resourceType, Volume = volume },
                out _, true);
        }
    }
}
