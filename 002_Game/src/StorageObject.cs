/*
 * A capacity-limited resource store with crate reservations. Content holds the current amount of
 * each type, and only types present in Capacity can be added. A sender first reserves one crate
 * with TryReserveAnyResourceForSending, which hands out a ticket without touching Content. Later,
 * OnReservedPortionGet removes the crate's volume, or OnReservedPortionCancelled drops the
 * reservation. Every count change goes through the virtual ChangeResourceCount, so subclasses can
 * observe it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModelService;
using UniRx;
using UnityEngine;

namespace Game
{
    public class StorageObject : IStorage
    {
        /// <summary>
        /// A type missing from this dictionary is refused by TryAddResource, TryAddResources and
        /// TryGetResource.
        /// </summary>
        public readonly IReadOnlyDictionary<string, int> Capacity;

        private readonly IItemModelStorage<ProductionResourceModel> _productionResources;

        public virtual Dictionary<string, int> Content { get; set; } = new Dictionary<string, int>();
        /// <summary>
        /// Open reservations keyed by ticket; their volume stays in Content until it is collected.
        /// </summary>
        private Dictionary<int, ReservedResourcesPortion> _reservedContainers =
            new Dictionary<int, ReservedResourcesPortion>();

        /// <summary>
        /// Tickets start at 1 and increase by one with each reservation, so each open reservation
        /// has its own key.
        /// </summary>
        private int _nextReservedContainerTicket = 1;

        public StorageObject(IReadOnlyDictionary<string, int> capacity, IModelStorage modelStorage)
        {
            Capacity = capacity;
            _productionResources = modelStorage.GetStorage<ProductionResourceModel>();
        }

        /// <summary>
        /// Without full receive, an overflow still fills to capacity. With max 10, current 8 and
        /// volume 5, it stores 10 and leaves a residue of 3.
        /// </summary>
        public bool TryAddResource(ProductionResourcePortion portion, out ProductionResourcePortion residue, bool requiresFullReceive = true)
        {
            if (!Capacity.TryGetValue(portion.Type, out var maxValue))
            {
                residue = portion;
                return false;
            }

            // A type that has a capacity but no entry yet counts as 0.
            var currentValue = Content.TryGetValue(portion.Type, out int count) ? count : 0;

            var appliedValue = currentValue + portion.Volume;
            // Reaching capacity exactly is allowed: with max 10 and current 8, a volume of 2
            // stores 10 and leaves an empty residue.
            if (appliedValue > maxValue)
            {
                if (requiresFullReceive)
                {
                    residue = portion;
                    return false;
                }

                ChangeResourceCount(portion.Type, maxValue);
                residue = new()
                {
                    Type = portion.Type,
                    Volume = appliedValue - maxValue
                };
                return true;
            }

            ChangeResourceCount(portion.Type, appliedValue);
            residue = ProductionResourcePortion.Empty;
            return true;
        }

        /// <summary>
        /// With receiveEvenLess the amount is capped at what is stored; without it a request for
        /// more than is stored takes nothing.
        /// </summary>
        public bool TryGetResource(ProductionResourcePortion required, out ProductionResourcePortion output, bool receiveEvenLess = false)
        {
            // Fails when the type has no capacity or no entry in Content. Reserved crates are not
            // subtracted here, so the check uses the whole stored amount.
            if (Capacity.ContainsKey(required.Type) && Content.TryGetValue(required.Type, out int currentValue))
            {
                int requiredValue = required.Volume;
                if (receiveEvenLess)
                    requiredValue = Mathf.Min(requiredValue, currentValue);

                // A zero amount counts as failure. With receiveEvenLess on an empty entry, stored
                // 0 makes requiredValue 0 and the call returns false.
                if (requiredValue != 0 && requiredValue <= currentValue)
                {
                    string resourceType = required.Type;
                    output = new()
                    {
                        Type = resourceType,
                        Volume = requiredValue
                    };
                    ChangeResourceCount(resourceType, Content[resourceType] - requiredValue);
                    return true;
                }
            }

            output = ProductionResourcePortion.Empty;
            return false;
        }

        public virtual void Dispose()
        {
            // Content is cleared directly rather than through ChangeResourceCount, so subclasses
            // get no change notification for it.
            _reservedContainers.Clear();
            Content.Clear();
        }

        public bool TryReserveAnyResourceForSending(IResourcesFilter filter, out ReservedResourcesPortion reservedPortion)
        {
            // Types are tried in Content's enumeration order, and the first one that passes the
            // filter and has a free crate is reserved.
            foreach (var pair in Content)
            {
                string type = pair.Key;

                if(!filter.Contains(type))
                    continue;

                int crateVolume = _productionResources.Get(type).CrateVolume;
                int content = pair.Value;

                // Only whole crates are reserved, each exactly CrateVolume.
                if (content >= crateVolume)
                {
                    if (_reservedContainers.Count != 0)
                    {
                        foreach (ReservedResourcesPortion resourcesPortion in _reservedContainers.Values)
                        {
                            // Volume already reserved for this type is not free. With content 25
                            // and a crate of 10, one open reservation of 10 leaves 15, enough for
                            // another crate; a second reservation leaves 5, and the type is
                            // skipped.
                            if (resourcesPortion.ResourcePortion.Type == type)
                                content -= resourcesPortion.ResourcePortion.Volume;
                        }

                        if (content < crateVolume)
                            continue;
                    }

                    int toReserveTicket = _nextReservedContainerTicket++;
                    reservedPortion = new ReservedResourcesPortion()
                    {
                        Ticket = toReserveTicket,
                        ResourcePortion = new ProductionResourcePortion
                        {
                            Type = type,
                            Volume = crateVolume
                        }
                    };
                    _reservedContainers.Add(toReserveTicket, reservedPortion);
                    return true;
                }
            }

            reservedPortion = default;
            return false;
        }

        public void OnReservedPortionGet(int ticket)
        {
            // Unknown or already handled tickets are ignored; the crate's volume leaves Content
            // only at this point.
            if (_reservedContainers.TryGetValue(ticket, out var reservedPortion))
            {
                var resourceType = reservedPortion.ResourcePortion.Type;
                ChangeResourceCount(resourceType, Content[resourceType] - reservedPortion.ResourcePortion.Volume);
                _reservedContainers.Remove(ticket);
            }
        }
        /// <summary>
        /// Dropping the ticket frees the crate for later reservations without changing Content.
        /// </summary>
        public void OnReservedPortionCancelled(int ticket) => _reservedContainers.Remove(ticket);

        public bool TryAddResources(ProductionResourcePortion[] portions)
        {
            // The first pass only validates, so a failed call changes nothing.
            foreach (var portion in portions)
            {
                if (!Capacity.TryGetValue(portion.Type, out var maxValue))
                {
                    return false;
                }

                // With capacity 10 and 4 stored, portions of 3 and 4 of the same type total 11 and
                // fail, although each would fit alone.
                if (!Content.TryGetValue(portion.Type, out var currentValue))
                    currentValue = 0;

                // Portions of the same type are checked together.
                if (currentValue + portions.Where(p => p.Type == portion.Type).Sum(p => p.Volume) > maxValue)
                {
                    return false;
                }
            }

            foreach (var portion in portions)
            {
                if (!Content.TryGetValue(portion.Type, out var currentValue))
                    currentValue = 0;

                // Content is read again for each portion, so several portions of one type add up.
                ChangeResourceCount(portion.Type, currentValue + portion.Volume);
            }

            return true;
        }

        /// <summary>
        /// All portions are checked first, so a failed request removes nothing; reserved crates are
        /// excluded from the check.
        /// </summary>
        public bool TryGetResources(ProductionResourcePortion[] portions)
        {
            foreach (var portion in portions)
            {
                // Capacity is not checked here. The type needs an entry in Content, and the amount
                // left after reserved crates must cover the summed request: 20 stored with one
                // crate of 10 reserved, and requests of 8 and 5, give 10 < 13, so nothing is
                // taken.
                if (!Content.TryGetValue(portion.Type, out int currentValue)
                    || currentValue - _reservedContainers.Values.Where(r => r.ResourcePortion.Type == portion.Type).Sum(r => r.ResourcePortion.Volume)
                    < portions.Where(p => p.Type == portion.Type).Sum(p => p.Volume))
                    return false;
            }

            foreach (var portion in portions)
            {
                string resourceType = portion.Type;
                ChangeResourceCount(resourceType, Content[resourceType] - portion.Volume);
            }

            return true;
        }

        /// <summary>
        /// The single point through which every add, take and collection writes a count.
        /// </summary>
        protected virtual void ChangeResourceCount(string key, int value) => Content[key] = value;
    }
}
