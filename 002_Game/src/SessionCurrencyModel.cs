/*
 * Holds the starting session currency amounts, either built in code or parsed from a dictionary.
 */
using System.Collections;
using Core;
using ModelService;

namespace Game
{
    public struct SessionCurrencyModel : IItemModel
    {
        public readonly int Energy;
        public readonly int EnergyHoney;
        
        private readonly string _id;
        public string Id => _id;

        public SessionCurrencyModel(
            string id,
            int energy,
            int energyHoney)
        {
            _id = id;
            Energy = energy;
            EnergyHoney = energyHoney;
        }
        
        public SessionCurrencyModel(IDictionary ht)
        {
            // The keys come from nameof, so renaming Id, Energy or EnergyHoney also changes which
            // dictionary keys are read.
            ParseUtil.TryGetValue(ht, nameof(Id), out _id);
            ParseUtil.TryGetValue(ht, nameof(Energy), out Energy);
            ParseUtil.TryGetValue(ht, nameof(EnergyHoney), out EnergyHoney);
        }
    }
}
