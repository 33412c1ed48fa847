/*
 * Immutable unit description parsed from a dictionary. It reads an id, a name, an avatar, a view
 * model id, a UnitType enum and a stats table built from two parallel lists of keys and values.
 */
using Core;
using ModelService;
using System.Collections;
using System.Collections.Generic;

namespace Game.Units
{
    public struct UnitModel : IItemModel
    {
        public readonly UnitType UnitType;

        public readonly string Name;
        public readonly string Avatar;
        public readonly string ViewModelId;

        /// <summary>
        /// A struct copy shares this dictionary reference, so changes to its contents show up in
        /// every copy.
        /// </summary>
        public readonly Dictionary<string, float> Stats;

        private readonly string _id;
        public string Id => _id;

        public UnitModel(IDictionary ht)
        {
            ParseUtil.TryGetValue(ht, "Id", out _id);

            ParseUtil.TryGetValue(ht, "Name", out Name);
            ParseUtil.TryGetValue(ht, "Avatar", out Avatar);
            ParseUtil.TryGetValue(ht, "ViewModelId", out ViewModelId);

            ParseUtil.TryGetEnumValue(ht, "UnitType", ref UnitType);

            // The stats dictionary is built by pairing entries of StatsKeyList with entries of
            // StatsValueList.
            ParseUtil.TryGetDictionary(ht, "StatsKeyList", "StatsValueList", ref Stats);
        }
    }
}
