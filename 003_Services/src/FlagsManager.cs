/*
 * Tracks counted flags per marker type. Each AddFlag issues a fresh Guid stored in that type's
 * set, and a type counts as present while its set exists. A per-type boolean reactive property is
 * set true on every add and false when the last Guid is removed or all are cleared, so observers
 * follow activity changes. Temporal flags wrap one Guid in a disposable that removes it.
 */
using System;
using System.Collections.Generic;
using UniRx;

namespace Services
{
    public class FlagsManager : IDisposable, IFlagsManager
    {
        private readonly Dictionary<Type, HashSet<Guid>> _activeFlags = 
            new Dictionary<Type, HashSet<Guid>>();
        private readonly Dictionary<Type, BoolReactiveProperty> _flagActivityProperties = 
            new Dictionary<Type, BoolReactiveProperty>();

        public bool HasFlag<T>() where T : IFlagEntity
        {
            var flagType = typeof(T);
            // Key presence is enough because ClearFlagsList removes a type's set as soon as it
            // becomes empty.
            return _activeFlags.ContainsKey(flagType);
        }

        public Guid AddFlag<T>() where T : IFlagEntity
        {
            var flagType = typeof(T);
            var guid = Guid.NewGuid();

            if (!_activeFlags.TryGetValue(flagType, out var flagsList))
            {
                _activeFlags[flagType] = new HashSet<Guid> { guid };
            }
            else
            {
                flagsList.Add(guid);
            }
            
            // Assigned on every add, so the property is created here even if nobody has asked for
            // it yet.
            GetOrCreateFlagProperty<T>().Value = true;

            return guid;
        }

        public IDisposable AddTemporalFlag<T>() where T : IFlagEntity
        {
            var guid = AddFlag<T>();

            // Disposing removes only this Guid, so other holders of the same type keep the flag
            // active.
            return Disposable.Create(() => RemoveFlag<T>(guid));
        }

        public void RemoveFlag<T>(Guid guid) where T : IFlagEntity
        {
            var flagType = typeof(T);
            if (_activeFlags.TryGetValue(flagType, out var flagsList))
            {
                flagsList.Remove(guid);
                // Example: two adds then one remove leave Count 1 and the flag active, and the
                // second remove empties the set.
                if (flagsList.Count == 0)
                    ClearFlagsList(flagType);
            }
        }

        public void RemoveAllFlagsOfType<T>() where T : IFlagEntity
        {
            var flagType = typeof(T);
            if (_activeFlags.TryGetValue(flagType, out var flagsList))
            {
                flagsList.Clear();
                ClearFlagsList(flagType);
            }
        }

        public IReadOnlyReactiveProperty<bool> GetOrCreateFlagReactiveProperty<T>() where T : IFlagEntity => 
            GetOrCreateFlagProperty<T>();

        public void Dispose()
        {
            foreach (var flagSet in _activeFlags.Values)
            {
                flagSet.Clear();
            }
            _activeFlags.Clear();
            
            foreach (var property in _flagActivityProperties.Values)
                property.Dispose();
        }
        
        private void ClearFlagsList(Type flagType)
        {
            _activeFlags.Remove(flagType);

            // Only types that already have a property get a false value, and the set entry is
            // removed either way.
            if (_flagActivityProperties.TryGetValue(flagType, out var property))
                property.Value = false;
        }

        private BoolReactiveProperty GetOrCreateFlagProperty<T>() where T : IFlagEntity
        {
            var flagType = typeof(T);
            if (!_flagActivityProperties.TryGetValue(flagType, out var property))
            {
                property = new BoolReactiveProperty(false);
                _flagActivityProperties.Add(flagType, property);
            }
            
            return property;
        }
    }
}
