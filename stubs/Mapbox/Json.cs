// Stand-in for Mapbox.Json (Mapbox's bundled copy of a JSON.NET-style serializer), as a thin layer over Newtonsoft.Json:
// a serializer with its own converters, readers and writers. Also the two namespaces the project imports without using
// anything from them: Mapbox.MinimalJson and Mapbox.Directions.
using System;
using System.Collections.Generic;
using System.IO;

namespace Mapbox.Json
{
    public class JsonReader : IDisposable
    {
        internal readonly Newtonsoft.Json.JsonReader Inner;

        internal JsonReader(Newtonsoft.Json.JsonReader inner) { Inner = inner; }

        public object Value => Inner.Value;
        public bool Read() => Inner.Read();
        public double? ReadAsDouble() => Inner.ReadAsDouble();
        public string ReadAsString() => Inner.ReadAsString();
        public void Dispose() => ((IDisposable)Inner).Dispose();
    }

    public class JsonTextReader : JsonReader
    {
        public JsonTextReader(TextReader reader) : base(new Newtonsoft.Json.JsonTextReader(reader)) { }
    }

    public class JsonWriter
    {
        internal readonly Newtonsoft.Json.JsonWriter Inner;

        internal JsonWriter(Newtonsoft.Json.JsonWriter inner) { Inner = inner; }

        public void WriteValue(object value) => Inner.WriteValue(value);
    }

    public abstract class JsonConverter
    {
        public abstract bool CanConvert(Type objectType);
        public abstract object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer);
        public abstract void WriteJson(JsonWriter writer, object value, JsonSerializer serializer);
    }

    public class JsonSerializer
    {
        public IList<JsonConverter> Converters { get; } = new List<JsonConverter>();

        public T Deserialize<T>(JsonReader reader) => (T)Deserialize(reader, typeof(T));

        public object Deserialize(JsonReader reader, Type objectType)
        {
            var inner = new Newtonsoft.Json.JsonSerializer();
            foreach (var c in Converters) inner.Converters.Add(new ConverterAdapter(c, this));
            return inner.Deserialize(reader.Inner, objectType);
        }

        // Lets one of this serializer's converters run inside Newtonsoft's.
        sealed class ConverterAdapter : Newtonsoft.Json.JsonConverter
        {
            readonly JsonConverter converter;
            readonly JsonSerializer owner;

            public ConverterAdapter(JsonConverter converter, JsonSerializer owner)
            {
                this.converter = converter;
                this.owner = owner;
            }

            public override bool CanConvert(Type objectType) => converter.CanConvert(objectType);

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
                => converter.ReadJson(new JsonReader(reader), objectType, existingValue, owner);

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
                => converter.WriteJson(new JsonWriter(writer), value, owner);
        }
    }
}

namespace Mapbox.MinimalJson
{
    // A parsed JSON value (EventManager imports this namespace but uses nothing from it).
    public sealed class JsonValue
    {
        readonly Newtonsoft.Json.Linq.JToken token;

        JsonValue(Newtonsoft.Json.Linq.JToken token) { this.token = token; }

        public static JsonValue Parse(string text) => new JsonValue(Newtonsoft.Json.Linq.JToken.Parse(text));
        public override string ToString() => token.ToString(Newtonsoft.Json.Formatting.None);
    }
}

namespace Mapbox.Directions
{
    // The Directions API client (FeatureManager imports this namespace but uses nothing from it). It asks no server.
    public sealed class Directions
    {
    }
}
