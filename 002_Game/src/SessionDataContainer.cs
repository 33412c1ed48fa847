/*
 * A session-wide entity holding currency stats and one reactive counter per resource key.
 * SetDefaultValues fills the currency from the single SessionCurrencyModel. Resource counters are
 * created on demand when someone subscribes, reads a property or sets volumes, and Dispose
 * disposes them all together.
 */
using System;
using System.Collections.Generic;
using EntityService;
using ModelService;
using UniRx;

namespace Game
{
    public class SessionDataContainer : IEntity
    {
        /// <summary>
        /// This is a constant, so every instance reports the same Guid.
        /// </summary>
        public string Guid => "SessionDataKeys";

        public readonly EntityStats Currency = new EntityStats();

        private readonly ModelService.IModelStorage _modelStorage;
        private readonly Dictionary<string, IntReactiveProperty> _resourceValues = new Dictionary<string, IntReactiveProperty>();

        public SessionDataContainer(
            IModelStorage modelStorage)
        {
            _modelStorage = modelStorage;
        }

        public void SetDefaultValues()
        {
            SessionCurrencyModel sessionCurrencyModel = _modelStorage.GetSingle<SessionCurrencyModel>();
            // Integer amounts from the model are stored as floats.
            Currency.Set<float>(SessionDataKeys.EnergyHoney, sessionCurrencyModel.EnergyHoney);
            Currency.Set<float>(SessionDataKeys.Energy, sessionCurrencyModel.Energy);
        }

        public void Dispose()
        {
            foreach (var value in _resourceValues.Values)
            {
                value.Dispose();
            }
            _resourceValues.Clear();
        }

        /// <summary>
        /// Subscribing creates the counter if needed, so it works before any volume is set; a UniRx
        /// ReactiveProperty pushes its current value to a new subscriber straight away.
        /// </summary>
        public IDisposable SubscribeToResourceValue(string resourceKey, Action<int> onResourceChangedAction) =>
            GetOrCreateResourceProperty(resourceKey)
                .Subscribe(onResourceChangedAction);

        /// <summary>
        /// Counters missing from the new volumes are set to 0 rather than removed, so existing
        /// subscribers stay attached. Starting from salt 5 and water 2, volumes { salt: 3 } leave
        /// salt at 3 and water at 0.
        /// </summary>
        public void SetResourceVolumes(Dictionary<string, int> volumes)
        {
            foreach (var resourceValue in _resourceValues)
            {
                if (!volumes.ContainsKey(resourceValue.Key))
                    resourceValue.Value.Value = 0;
            }

            foreach (KeyValuePair<string, int> pair in volumes)
            {
                GetOrCreateResourceCounter(pair.Key).Value = pair.Value;
            }
        }

        /// <summary>
        /// Reading never creates a counter, and an unknown key reads as 0.
        /// </summary>
        public int GetResourceCount(string resourceKey) => 
            _resourceValues.TryGetValue(resourceKey, out IntReactiveProperty value) ? value.Value : 0;
        
        public IReadOnlyReactiveProperty<int> GetOrCreateResourceProperty(string resourceKey) => 
            GetOrCreateResourceCounter(resourceKey);

        private IntReactiveProperty GetOrCreateResourceCounter(string resourceKey)
        {
            if (!_resourceValues.TryGetValue(resourceKey, out IntReactiveProperty value))
            {
                value = new IntReactiveProperty();
                _resourceValues.Add(resourceKey, value);
            }

            return value;
        }
    }
}
