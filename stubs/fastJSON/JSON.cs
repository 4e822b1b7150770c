// Stand-in for fastJSON's JSON class, handing on to Newtonsoft.Json: public fields and properties (read-only ones only when
// asked), [DataMember(Name)] renames, [NonSerialized]/[XmlIgnore] skipped, enums as names; Parse gives plain
// Dictionary<string, object> / List<object> / long / double / string / bool / null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace fastJSON
{
    public static class JSON
    {
        public static JSONParameters Parameters = new JSONParameters();

        private static readonly FastJsonContractResolver WritableOnlyResolver = new FastJsonContractResolver(false);
        private static readonly FastJsonContractResolver ShowReadOnlyResolver = new FastJsonContractResolver(true);

        public static string ToJSON(object obj)
        {
            return ToJSON(obj, Parameters);
        }

        public static string ToJSON(object obj, JSONParameters param)
        {
            return JsonConvert.SerializeObject(obj, CreateSettings(param ?? Parameters));
        }

        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, CreateSettings(Parameters));
        }

        public static object Parse(string json)
        {
            if (json == null)
                return null;
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
            {
                return ReadNext(reader) ? ReadPlain(reader) : null;
            }
        }

        public static string Beautify(string input)
        {
            using (var reader = new JsonTextReader(new StringReader(input)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
            using (var text = new StringWriter(CultureInfo.InvariantCulture))
            using (var writer = new JsonTextWriter(text) { Formatting = Formatting.Indented, Indentation = 3 })
            {
                writer.WriteToken(reader);
                writer.Flush();
                return text.ToString();
            }
        }

        // Copies through JSON, keeping the runtime types of the object and of its members.
        public static T DeepCopy<T>(T obj)
        {
            if (obj == null)
                return default;
            var settings = new JsonSerializerSettings
            {
                ContractResolver = WritableOnlyResolver,
                DateParseHandling = DateParseHandling.None,
                TypeNameHandling = TypeNameHandling.Auto,
                DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            };
            return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(obj, obj.GetType(), settings), obj.GetType(), settings);
        }

        private static JsonSerializerSettings CreateSettings(JSONParameters param)
        {
            var settings = new JsonSerializerSettings
            {
                ContractResolver = param.ShowReadOnlyProperties ? ShowReadOnlyResolver : WritableOnlyResolver,
                NullValueHandling = param.SerializeNullValues ? NullValueHandling.Include : NullValueHandling.Ignore,
                DateTimeZoneHandling = param.UseUTCDateTime ? DateTimeZoneHandling.Utc : DateTimeZoneHandling.Local,
                DateFormatString = (param.DateTimeMilliseconds ? "yyyy-MM-dd'T'HH:mm:ss.fff" : "yyyy-MM-dd'T'HH:mm:ss") + (param.UseUTCDateTime ? "'Z'" : ""),
                DateParseHandling = DateParseHandling.None,
                StringEscapeHandling = param.UseEscapedUnicode ? StringEscapeHandling.EscapeNonAscii : StringEscapeHandling.Default,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Converters = { new PlainObjectConverter() },
            };
            if (!param.UseValuesOfEnums)
                settings.Converters.Add(new StringEnumConverter());
            return settings;
        }

        private static bool ReadNext(JsonReader reader)
        {
            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.Comment)
                    return true;
            }
            return false;
        }

        private static object ReadPlain(JsonReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    var dictionary = new Dictionary<string, object>();
                    while (ReadNext(reader) && reader.TokenType == JsonToken.PropertyName)
                    {
                        var name = (string)reader.Value;
                        ReadNext(reader);
                        dictionary[name] = ReadPlain(reader);
                    }
                    return dictionary;
                case JsonToken.StartArray:
                    var list = new List<object>();
                    while (ReadNext(reader) && reader.TokenType != JsonToken.EndArray)
                        list.Add(ReadPlain(reader));
                    return list;
                case JsonToken.Integer:
                    return reader.Value is BigInteger big ? (object)(double)big : Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
                case JsonToken.Float:
                    return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                case JsonToken.Undefined:
                    return null;
                default:
                    return reader.Value;
            }
        }

        // Values declared as object are read as Parse would give them instead of as JObject/JArray.
        private sealed class PlainObjectConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(object);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return ReadPlain(reader);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }

        // Picks members the way fastJSON does rather than by Newtonsoft's opt-in/opt-out attributes.
        private sealed class FastJsonContractResolver : DefaultContractResolver
        {
            private readonly bool showReadOnly;

            public FastJsonContractResolver(bool showReadOnly)
            {
                this.showReadOnly = showReadOnly;
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var fields = objectType.GetFields(BindingFlags.Public | BindingFlags.Instance)
                    .Where(f => !f.IsDefined(typeof(NonSerializedAttribute), false));
                var properties = objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetGetMethod() != null && p.GetIndexParameters().Length == 0);
                return fields.Cast<MemberInfo>().Concat(properties)
                    .Where(m => !m.GetCustomAttributes(true).Any(a => a is JsonIgnoreAttribute || a.GetType().Name == "XmlIgnoreAttribute"))
                    .ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, MemberSerialization.OptOut);
                var writable = member is FieldInfo field ? !field.IsInitOnly : ((PropertyInfo)member).GetSetMethod(true) != null;
                var dataMember = member.GetCustomAttribute<DataMemberAttribute>(true);
                property.PropertyName = string.IsNullOrEmpty(dataMember?.Name) ? member.Name : dataMember.Name;
                property.Readable = true;
                property.Writable = writable;
                property.Ignored = !writable && !showReadOnly && !IsAnonymous(member.DeclaringType);
                return property;
            }

            private static bool IsAnonymous(Type type)
            {
                return type.IsDefined(typeof(CompilerGeneratedAttribute), false) && type.Name.Contains("AnonymousType");
            }
        }
    }
}
