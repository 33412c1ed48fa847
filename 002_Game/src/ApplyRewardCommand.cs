/*
 * Grants a reward. Resources are offered to each tracking storage in turn until all of the volume
 * is placed. Currency is added to the session data.
 */
using CommandService;
using EntityService;

namespace Game
{
    public class ApplyRewardCommand: Command
    {
        private readonly EntityStorage _entityStorage;
        public override string Id => "ApplyRewardCommand";
        
        private SessionDataContainer SessionData => _entityStorage.GetSingleByType<SessionDataContainer>();
        private EntitiesList<ITrackingStorage> Storages => _entityStorage.GetSingleByType<EntitiesList<ITrackingStorage>>();

        public ApplyRewardCommand(EntityStorage entityStorage)
        {
            _entityStorage = entityStorage;
        }

        /// <summary>
        /// Only Resource and Currency rewards are handled; any other type does nothing.
        /// </summary>
        public void Execute(RewardContainer reward)
        {
            switch (reward.Type)
            {
                case RewardType.Resource:
                    AddResources(reward.Key, reward.IntValue);
                    break;
                case RewardType.Currency:
                    AddCurrency(reward.Key, reward.IntValue);
                    break;
            }
        }

        public void AddResources(string key, int value)
        {
            var resourcePortion = new ProductionResourcePortion()
            {
                Type = key,
                Volume = value
            };

            var storages = Storages;
            
            if (storages.IsNotEmpty)
            {
                foreach (var storage in storages)
                {
                    // The out parameter returns the part that was not stored, and it is offered to
                    // the next storage. For example, with 50 units, if the first storage takes 30,
                    // the next is offered 20. Anything left after the last storage is not placed
                    // by this method.
                    if (storage.TryAddResource(resourcePortion, out resourcePortion, false))
                    {
                        if (resourcePortion.Volume == 0)
                            return;
                    }
                }
            }
        }

        private void AddCurrency(string key, int value)
        {
            // Get is called with a default of 0 before the value is added.
            SessionData.Currency.Get(key, 0).Add(value);
        }
    }
}
