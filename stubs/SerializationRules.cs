// Stand-in for the Unity engine (no rendering): SerializationRules, which fields Unity serializes.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unity's serialization rules, shared by Instantiate and JsonUtility: a field is serialized
    /// when it is public or [SerializeField], not static, const, readonly or [NonSerialized], and
    /// of a serializable type (primitives, enums, strings, engine Objects, engine value types,
    /// [Serializable] classes and structs, one-dimensional arrays and List&lt;T&gt; of those).
    /// </summary>
    internal static class SerializationRules
    {
        internal const BindingFlags DeclaredInstance =
            BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsEngineType(Type type)
        {
            return type.Assembly == typeof(Object).Assembly;
        }

        /// <summary>Object, Component, Behaviour, MonoBehaviour, Transform: their own fields are engine bookkeeping.</summary>
        internal static bool IsCoreBase(Type type)
        {
            return type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) ||
                   type == typeof(MonoBehaviour) || type == typeof(Transform) || type == typeof(ScriptableObject);
        }

        internal static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        internal static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal);
        }

        /// <summary>Marked [NonSerialized].</summary>
        internal static bool IsNonSerialized(FieldInfo field)
        {
            return field.IsDefined(typeof(NonSerializedAttribute), false);
        }

        internal static bool IsSerializedField(FieldInfo field)
        {
            if (field.IsStatic || field.IsLiteral || field.IsInitOnly || SerializationRules.IsNonSerialized(field))
                return false;
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
                return false;
            return IsSerializableType(field.FieldType);
        }

        internal static bool IsSerializableType(Type type)
        {
            if (IsSimple(type) || typeof(Object).IsAssignableFrom(type))
                return true;
            if (typeof(Delegate).IsAssignableFrom(type))
                return false;
            if (type.IsArray)
                return type.GetArrayRank() == 1 && IsElementType(type.GetElementType());
            if (IsList(type))
                return IsElementType(type.GetGenericArguments()[0]);
            if (type.IsGenericType || type.IsAbstract || type.IsInterface)
                return false;
            if (IsEngineType(type))
                return true;
            return type.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsElementType(Type type)
        {
            return !type.IsArray && !IsList(type) && IsSerializableType(type);
        }

        /// <summary>The serialized fields of type, base-class fields first (engine bookkeeping bases skipped).</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] fields;
            if (serializedFields.TryGetValue(type, out fields))
                return fields;

            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && !IsCoreBase(t); t = t.BaseType)
                chain.Insert(0, t);

            List<FieldInfo> list = new List<FieldInfo>();
            for (int i = 0; i < chain.Count; i++)
            {
                FieldInfo[] declared = chain[i].GetFields(DeclaredInstance);
                for (int f = 0; f < declared.Length; f++)
                {
                    if (IsSerializedField(declared[f]))
                        list.Add(declared[f]);
                }
            }

            fields = list.ToArray();
            serializedFields[type] = fields;
            return fields;
        }
    }
}
