/*
 * Base for one named state that can be applied to a target or taken from it, with a helper that
 * deep-copies an object through a JSON round-trip.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace Game.Utils.MonoState.Core
{
    /// <typeparam name="T">target type</typeparam>
    public abstract class MonoStateInfo<T>
    {
        [SerializeField] private string stateName;
        public abstract void Apply(T target);
        public abstract void Take(T target);

        public string Name
        {
            get => stateName;
            set => stateName = value;
        }
        
        public static T GetCopy(T obj)
        {
            if (obj == null)
                return default;

            // Reference loops are skipped instead of throwing, and honoring [Serializable] makes
            // Json.NET copy the fields of types marked with it, private fields included.
            var settings = new JsonSerializerSettings {ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                ContractResolver = new DefaultContractResolver {IgnoreSerializableAttribute = false}};

            var json = JsonConvert.SerializeObject(obj, settings);
            return JsonConvert.DeserializeObject<T>(json, settings);
        }
    }
}
