/*
 * Maps string keys to Types; Register throws on a duplicate key and Get on a missing one, so Has
 * lets a caller check first.
 */
using System;
using System.Collections.Generic;

namespace InteractorService
{
    public class InteractorTypeStorage
    {
        private readonly Dictionary<string, Type> _dictionary = new Dictionary<string, Type>();
        
        public void Register(string key, Type value)
        {
            _dictionary.Add(key, value);
        }

        public Type Get(string key)
        {
            return _dictionary[key];
        }

        public bool Has(string key)
        {
            return _dictionary.ContainsKey(key);
        }
    }
}
