/*
 * A storage sink for a single resource type. Portions of ResourceId are accepted and discarded,
 * every other type is refused, and nothing is ever held or handed out. The reservation callbacks
 * do nothing, because no tickets are ever issued.
 */
namespace Game
{
    public class ResourceRecycler : IStorage
    {
        public readonly string ResourceId;

        public ResourceRecycler(string resourceId)
        {
            ResourceId = resourceId;
        }

        public void OnReservedPortionCancelled(int ticket)
        {
        }

        public void OnReservedPortionGet(int ticket)
        {
        }

        public bool TryAddResource(ProductionResourcePortion portion, out ProductionResourcePortion residue,
            bool requiresFullReceive)
        {
            // Accepts the whole portion whatever requiresFullReceive says and leaves an empty
            // residue; a portion of any other type comes back unchanged as residue.
            if (portion.Type == ResourceId)
            {
                residue = ProductionResourcePortion.Empty;
                return true;
            }

            residue = portion;
            return false;
        }

        public bool TryAddResources(ProductionResourcePortion[] portions)
        {
            // True only when every portion is of ResourceId, so an empty array also succeeds.
            foreach (var portion in portions)
            {
                if (portion.Type != ResourceId)
                    return false;
            }

            return true;
        }

        public bool TryGetResources(ProductionResourcePortion[] portions)
        {
            return false;
        }

        public bool TryReserveAnyResourceForSending(IResourcesFilter filter, out ReservedResourcesPortion reservedPortion)
        {
            reservedPortion = default;
            return false;
        }
    }
}
