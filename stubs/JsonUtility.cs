// Stand-in for the Unity engine (no rendering): JsonUtility, JSON of serialized fields.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// JSON of an object's serialized fields (public and [SerializeField]; arrays, List&lt;T&gt;,
    /// nested [Serializable] classes and engine structs such as Vector3), as Unity's JsonUtility
    /// writes and reads them. Enums are numbers; references to engine Objects are written as
    /// {"instanceID":n} and not read back.
    /// </summary>
    public static class JsonUtility
    {
        private const int MaxDepth = 10;

        /// <summary>Compact JSON of obj's serialized fields ("" for null).</summary>
        public static string ToJson(object obj)
        {
            if (obj == null)
                return "";

            Type type = obj.GetType();
            // Unity's ToJson writes "{}" for a top-level array or List rather than throwing; this
            // stub throws an ArgumentException for those and for simple values.
            if (SerializationRules.IsSimple(type) || type.IsArray || SerializationRules.IsList(type))
                throw new ArgumentException("JSON must represent an object type.");

            StringBuilder builder = new StringBuilder();
            WriteObject(builder, obj, type, 0);
            return builder.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return default(T);

            Type type = typeof(T);
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");

            try
            {
                using (JsonDocument document = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
                {
                    if (document.RootElement.ValueKind != JsonValueKind.Object)
                        throw new ArgumentException("JSON must represent an object type.");
                    object target = World.CreateInstanceOf(type);
                    ReadObject(target, type, document.RootElement, 0);
                    return (T)target;
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        // ----- writing -----

        private static void WriteObject(StringBuilder builder, object obj, Type type, int depth)
        {
            FieldInfo[] fields = SerializationRules.SerializedFields(type);
            builder.Append('{');
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0)
                    builder.Append(',');
                WriteString(builder, fields[i].Name);
                builder.Append(':');
                WriteValue(builder, fields[i].GetValue(obj), fields[i].FieldType, depth + 1);
            }
            builder.Append('}');
        }

        private static void WriteValue(StringBuilder builder, object value, Type type, int depth)
        {
            if (type == typeof(string))
            {
                WriteString(builder, (string)value ?? "");
                return;
            }
            if (type == typeof(bool))
            {
                builder.Append((bool)value ? "true" : "false");
                return;
            }
            if (type == typeof(float))
            {
                builder.Append(FormatFloating(((float)value).ToString("R", CultureInfo.InvariantCulture)));
                return;
            }
            if (type == typeof(double))
            {
                builder.Append(FormatFloating(((double)value).ToString("R", CultureInfo.InvariantCulture)));
                return;
            }
            if (type.IsEnum)
            {
                builder.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                return;
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                return;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object reference = value as Object;
                builder.Append("{\"instanceID\":").Append(Object.IsAlive(reference) ? reference.GetHashCode() : 0).Append('}');
                return;
            }
            if (type.IsArray || SerializationRules.IsList(type))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList list = value as IList;
                builder.Append('[');
                int count = list == null ? 0 : list.Count;
                for (int i = 0; i < count; i++)
                {
                    if (i > 0)
                        builder.Append(',');
                    WriteValue(builder, list[i], element, depth + 1);
                }
                builder.Append(']');
                return;
            }

            if (depth > MaxDepth)
            {
                builder.Append("{}");
                return;
            }
            // A [Serializable] class or struct: a null class is written as its default, as Unity does.
            WriteObject(builder, value ?? World.CreateInstanceOf(type), type, depth);
        }

        private static string FormatFloating(string text)
        {
            if (text.IndexOf('.') >= 0 || text.IndexOf('E') >= 0 || text.IndexOf('N') >= 0 || text.IndexOf('I') >= 0)
                return text;
            return text + ".0";
        }

        private static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else
                            builder.Append(c);
                        break;
                }
            }
            builder.Append('"');
        }

        // ----- reading -----

        private static void ReadObject(object target, Type type, JsonElement element, int depth)
        {
            FieldInfo[] fields = SerializationRules.SerializedFields(type);
            for (int i = 0; i < fields.Length; i++)
            {
                JsonElement property;
                if (!element.TryGetProperty(fields[i].Name, out property))
                    continue;
                object value;
                if (TryRead(property, fields[i].FieldType, depth + 1, out value))
                    fields[i].SetValue(target, value);
            }
        }

        private static bool TryRead(JsonElement element, Type type, int depth, out object value)
        {
            value = null;
            JsonValueKind kind = element.ValueKind;

            if (type == typeof(string))
            {
                if (kind == JsonValueKind.String)
                    value = element.GetString();
                else if (kind == JsonValueKind.Null)
                    value = "";
                else
                    return false;
                return true;
            }
            if (type == typeof(bool))
            {
                if (kind != JsonValueKind.True && kind != JsonValueKind.False)
                    return false;
                value = kind == JsonValueKind.True;
                return true;
            }
            if (type.IsEnum)
            {
                long number;
                if (kind == JsonValueKind.Number && element.TryGetInt64(out number))
                {
                    value = Enum.ToObject(type, number);
                    return true;
                }
                if (kind == JsonValueKind.String)
                {
                    object parsed;
                    if (!Enum.TryParse(type, element.GetString(), true, out parsed))
                        return false;
                    value = parsed;
                    return true;
                }
                return false;
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (kind != JsonValueKind.Number)
                    return false;
                try
                {
                    if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
                    {
                        value = Convert.ChangeType(element.GetDouble(), type, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        long number;
                        value = element.TryGetInt64(out number)
                            ? Convert.ChangeType(number, type, CultureInfo.InvariantCulture)
                            : Convert.ChangeType(Math.Truncate(element.GetDouble()), type, CultureInfo.InvariantCulture);
                    }
                    return true;
                }
                catch (OverflowException)
                {
                    return false;
                }
            }
            if (typeof(Object).IsAssignableFrom(type))
                return false;

            if (type.IsArray || SerializationRules.IsList(type))
            {
                if (kind != JsonValueKind.Array)
                    return false;
                Type itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList items = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(itemType));
                foreach (JsonElement item in element.EnumerateArray())
                {
                    object itemValue;
                    items.Add(TryRead(item, itemType, depth + 1, out itemValue) ? itemValue : Default(itemType));
                }
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(itemType, items.Count);
                    items.CopyTo(array, 0);
                    value = array;
                }
                else
                {
                    value = items;
                }
                return true;
            }

            if (kind != JsonValueKind.Object || depth > MaxDepth)
                return false;
            object nested = World.CreateInstanceOf(type);
            ReadObject(nested, type, element, depth);
            value = nested;
            return true;
        }

        private static object Default(Type type)
        {
            if (type == typeof(string))
                return "";
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
