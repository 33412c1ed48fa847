/*
 * Two IStorage implementations with fixed behaviour. One always supplies its resource and refuses
 * input; the other takes any input and supplies nothing. Neither keeps contents or reservations,
 * so the reservation callbacks do nothing.
 */
using ModelService;

namespace Game
{
    public class Dev_InfiniteResourceSupplier : IStorage
    {
        public readonly string ResourceId;
        private readonly int _crateVolume;

        public Dev_InfiniteResourceSupplier(string resourceId, IModelStorage modelStorage)
        {
            ResourceId = resourceId;
            // The crate volume is read once here and reused for every reservation.
            _crateVolume = modelStorage.GetStorage<ProductionResourceModel>().Get(ResourceId).CrateVolume;
        }
        public void OnReservedPortionCancelled(int ticket) {}
        public void OnReservedPortionGet(int ticket) {}

        /// <summary>
        /// Refuses every portion and returns the whole portion as residue, whatever
        /// requiresFullReceive is.
        /// </summary>
        public bool TryAddResource(ProductionResourcePortion portion, out ProductionResourcePortion residue, bool requiresFullReceive)
        {
            residue = portion;
            return false;
        }

        public bool TryAddResources(ProductionResourcePortion[] portions) => false;

        public bool TryGetResources(ProductionResourcePortion[] portions) => true;

        /// <summary>
        /// The filter is ignored: each call reserves one crate of ResourceId, and the other fields
        /// of the reserved portion keep their default values.
        /// </summary>
        public bool TryReserveAnyResourceForSending(IResourcesFilter filter, out ReservedResourcesPortion reservedPortion)
        {
            reservedPortion = new ReservedResourcesPortion
            {
                ResourcePortion = new ProductionResourcePortion
                {
                    Type = ResourceId,
                    Volume = _crateVolume,
                }
            };
            return true;
        }
    }

    public class Dev_UtilizingStorage : IStorage
    {
        public void OnReservedPortionCancelled(int ticket) {}
        public void OnReservedPortionGet(int ticket) {}

        /// <summary>
        /// Accepts any portion in full with an empty residue and discards it.
        /// </summary>
        public bool TryAddResource(ProductionResourcePortion portion, out ProductionResourcePortion residue, bool requiresFullReceive)
        {
            residue = ProductionResourcePortion.Empty;
            return true;
        }

        public bool TryAddResources(ProductionResourcePortion[] portions)
        {
            return true;
        }

        public bool TryGetResources(ProductionResourcePortion[] portions)
        {
            return false;
        }

        public bool TryReserveAnyResourceForSending(IResourcesFilter filter,
            out ReservedResourcesPortion reservedPortion)
        {
            reservedPortion = default;
            return false;
        }
    }
}
