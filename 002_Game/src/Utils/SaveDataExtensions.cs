/*
 * Converts positions between Unity's Vector3 and the plain-float Vector3Data kept in save data,
 * and turns any save object into JSON and back with Newtonsoft.Json.
 */
using Game.SaveLoadModule;
using Newtonsoft.Json;
using UnityEngine;

namespace Game.Utils
{
    /// <summary>
    /// Conversions for the save data, which is stored as JSON.
    /// </summary>
    public static class SaveDataExtensions
    {
        public static Vector3 AsUnityVector(this Vector3Data data) => new Vector3(data.x, data.y, data.z);

        public static Vector3Data AsVectorData(this Vector3 vector) => new Vector3Data(vector.x, vector.y, vector.z);

        /// <summary>
        /// Default serializer settings are used, so public fields and properties are written and
        /// Vector3Data comes out as x, y and z.
        /// </summary>
        public static string ToJson(this object data) => JsonConvert.SerializeObject(data);

        public static T ToDeserialized<T>(this string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
