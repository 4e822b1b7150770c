/*
 * A serializable x, y, z float triple that converts to and from a Unity Vector3, plus a JSON
 * converter that only reads it.
 */
using System;
using Mapbox.Json;
using UnityEngine;

namespace PeldaRia.Maths
{
    [Serializable]
    public class VectorData
    {
        public float x;
        public float y;
        public float z;

        public Vector3 ToUnityVector() => new Vector3(x, y, z);

        public VectorData() { }

        public VectorData(Vector3 unityVector)
        {
            x = unityVector.x;
            y = unityVector.y;
            z = unityVector.z;
        }
    }

    public class VectorDataConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(VectorData);

        /// <summary>
        /// Reads the values by position, not by name. Starting on the opening token, each Read
        /// skips one token (a property name in {"x":1,"y":2,"z":3}) and ReadAsDouble takes the
        /// next, so the fields must come in x, y, z order. The final Read leaves the reader on the
        /// closing token.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var vectorData = new VectorData();
            reader.Read();
            vectorData.x = (float)reader.ReadAsDouble();
            reader.Read();
            vectorData.y = (float)reader.ReadAsDouble();
            reader.Read();
            vectorData.z = (float)reader.ReadAsDouble();
            reader.Read();

            return vectorData;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
