// Stand-in for the Unity engine's JsonUtility, with the engine's rules: public fields and [SerializeField] fields
// of [Serializable] types, no properties, no dictionaries, engine objects written as {"instanceID": n}.
// Newtonsoft.Json does the reading and writing through the contract resolver below.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new EngineContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new ObjectReferenceConverter() }
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            if (!IsObjectShaped(obj.GetType()))
            {
                return "{}";
            }
            StringWriter text = new StringWriter();
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                // The Object converter in settings also matches the root value, so passing a
                // MonoBehaviour or ScriptableObject here writes only {"instanceID": n}, unlike
                // Unity, which writes that object's serialized fields.
                JsonSerializer.Create(settings).Serialize(writer, obj);
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (typeof(T).IsAbstract || typeof(Object).IsAssignableFrom(typeof(T)))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + typeof(T).Name + ".'");
            }
            if (string.IsNullOrWhiteSpace(json) || !IsObjectShaped(typeof(T)))
            {
                return default(T);
            }
            // Malformed JSON throws a Newtonsoft.Json exception here, unlike Unity, which throws
            // an ArgumentException.
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        private static bool IsObjectShaped(Type t)
        {
            return !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !t.IsArray && !IsList(t);
        }

        internal static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            return field.IsPublic || field.IsDefined(typeof(SerializeField), false);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                Type e = t.GetElementType();
                return t.GetArrayRank() == 1 && !e.IsArray && !IsList(e) && IsSerializableType(e);
            }
            if (IsList(t))
            {
                Type e = t.GetGenericArguments()[0];
                return !e.IsArray && !IsList(e) && IsSerializableType(e);
            }
            if (t.IsAbstract || t.IsInterface || t.IsPointer || t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System")))
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        private sealed class EngineContractResolver : DefaultContractResolver
        {
            protected override JsonContract CreateContract(Type objectType)
            {
                if (objectType.IsPrimitive || objectType.IsEnum || objectType == typeof(string) || objectType.IsArray || IsList(objectType)
                    || Nullable.GetUnderlyingType(objectType) != null)
                {
                    return base.CreateContract(objectType);
                }
                JsonObjectContract contract = CreateObjectContract(objectType);
                if (contract.DefaultCreator == null && !objectType.IsValueType)
                {
                    ConstructorInfo ctor = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (ctor != null)
                    {
                        contract.DefaultCreator = () => ctor.Invoke(null);
                        contract.DefaultCreatorNonPublic = false;
                    }
                }
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                List<Type> chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                List<JsonProperty> properties = new List<JsonProperty>();
                foreach (Type t in chain)
                {
                    if (t.Assembly == typeof(object).Assembly)
                    {
                        continue;
                    }
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!IsSerializedField(field) || !IsSerializableType(field.FieldType))
                        {
                            continue;
                        }
                        JsonProperty p = CreateProperty(field, memberSerialization);
                        p.ValueProvider = new EmptyForNullValueProvider(p.ValueProvider, field.FieldType);
                        p.Readable = true;
                        p.Writable = true;
                        p.Ignored = false;
                        properties.Add(p);
                    }
                }
                return properties;
            }
        }

        // The engine never writes null for a string, list, array or serializable class field: it writes an empty one.
        private sealed class EmptyForNullValueProvider : IValueProvider
        {
            private readonly IValueProvider inner;
            private readonly Type type;

            public EmptyForNullValueProvider(IValueProvider inner, Type type)
            {
                this.inner = inner;
                this.type = type;
            }

            public object GetValue(object target)
            {
                object value = inner.GetValue(target);
                if (value != null || typeof(Object).IsAssignableFrom(type))
                {
                    return value;
                }
                if (type == typeof(string))
                {
                    return "";
                }
                if (type.IsArray)
                {
                    return Array.CreateInstance(type.GetElementType(), 0);
                }
                ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                return ctor == null ? null : ctor.Invoke(null);
            }

            public void SetValue(object target, object value)
            {
                inner.SetValue(target, value);
            }
        }

        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value == null ? 0 : ((Object)value).instanceId);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                JToken token = JToken.Load(reader);
                JToken id = token.Type == JTokenType.Object ? token["instanceID"] : null;
                Object found = id == null ? null : Object.FindById((int)id);
                return found != null && objectType.IsInstanceOfType(found) ? found : null;
            }
        }
    }
}
