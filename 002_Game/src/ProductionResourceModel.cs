/*
 * Immutable item definition whose Id, crate volume and crate color are read by key from a
 * dictionary through ParseUtil.
 */
using System.Collections;
using Core;
using ModelService;
using UnityEngine;

namespace Game
{
    public readonly struct ProductionResourceModel : IItemModel
    {
        private readonly string _id;
        public string Id => _id;
        
        public readonly int CrateVolume;
        public readonly Color CrateColor;

        public ProductionResourceModel(IDictionary ht)
        {
            // Properties cannot be out arguments, so Id is filled through its backing field.
            ParseUtil.TryGetValue(ht, "Id", out _id);
            ParseUtil.TryGetValue(ht, "CrateVolume", out CrateVolume);
            ParseUtil.TryGetValue(ht, "CrateColor", out CrateColor);
        }
    }
}
