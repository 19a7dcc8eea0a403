// Stand-in for the engine's JsonUtility: reads JSON into the fields the engine would serialize.
using System;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// JSON objects fill the fields that SerializedFields.Of lists, recursing per field; other
    /// values, primitives and engine Objects go straight to System.Text.Json.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default;
            }
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                return (T)Read(document.RootElement, typeof(T));
            }
        }

        private static object Read(JsonElement element, Type type)
        {
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            if (element.ValueKind != JsonValueKind.Object || type.IsPrimitive || typeof(Object).IsAssignableFrom(type))
            {
                return element.Deserialize(type, options);
            }
            object instance = Activator.CreateInstance(type, true);
            foreach (FieldInfo field in SerializedFields.Of(type))
            {
                if (element.TryGetProperty(field.Name, out JsonElement value))
                {
                    field.SetValue(instance, Read(value, field.FieldType));
                }
            }
            return instance;
        }
    }
}
