// Stand-in for the Unity engine (no rendering): ObjectCloner, what Instantiate does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Clones a GameObject hierarchy: every GameObject (name, tag, active flag, local transform)
    /// and every component with its serialized fields. Game components copy the fields Unity
    /// serializes (<see cref="SerializationRules"/>); components of the stand-in itself copy all
    /// their instance fields except [NonSerialized] and delegate fields. References to objects of
    /// the cloned hierarchy point at their clones; arrays and lists are copied; [Serializable]
    /// classes are deep-copied. The clone's behaviours get Awake and OnEnable once it is placed.
    /// </summary>
    internal static class ObjectCloner
    {
        private const int MaxDepth = 10;

        internal static Object Clone(Object original, GameObject source, Transform parent, Vector3 position, Quaternion rotation, bool placeInWorld)
        {
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            SceneKind kind = (object)parent != null ? parent.gameObject.sceneKind : SceneKind.Active;

            GameObject root = CreateShell(source, kind, map, pairs);
            root.SetName(source.name + "(Clone)");

            for (int i = 0; i < pairs.Count; i++)
                CopyFields(pairs[i].Key, pairs[i].Value, map);

            Transform rootTransform = root.transform;
            if ((object)parent != null)
            {
                rootTransform.parentTransform = parent;
                parent.children.Add(rootTransform);
            }
            if (placeInWorld)
            {
                rootTransform.position = position;
                rootTransform.rotation = rotation;
            }

            World.SyncHierarchy(root);

            if (original is GameObject)
                return root;
            return (Object)map[original];
        }

        /// <summary>GameObjects and empty components of the clone, registered without messages.</summary>
        private static GameObject CreateShell(GameObject source, SceneKind kind, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject clone = new GameObject(source.name, kind);
            clone.activeSelfValue = source.activeSelfValue;
            clone.tag = source.tag;
            map[source] = clone;

            Transform sourceTransform = source.transform;
            Transform cloneTransform = clone.transform;
            map[sourceTransform] = cloneTransform;
            cloneTransform.localPositionValue = sourceTransform.localPositionValue;
            cloneTransform.localRotationValue = sourceTransform.localRotationValue;
            cloneTransform.localScaleValue = sourceTransform.localScaleValue;

            for (int i = 0; i < source.components.Count; i++)
            {
                Component component = source.components[i];
                if (component is Transform || component.isDestroyed)
                    continue;

                Component copy = World.CreateComponent(component.GetType());
                World.Attach(copy, clone);
                Behaviour behaviour = component as Behaviour;
                if ((object)behaviour != null)
                    ((Behaviour)copy).enabledValue = behaviour.enabledValue;
                map[component] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(component, copy));
            }

            List<Transform> children = sourceTransform.children;
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i].gameObject.isDestroyed)
                    continue;
                GameObject child = CreateShell(children[i].gameObject, kind, map, pairs);
                child.transform.parentTransform = cloneTransform;
                cloneTransform.children.Add(child.transform);
            }
            return clone;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type type = source.GetType(); type != null && type != typeof(object) && type != typeof(ValueType) && !SerializationRules.IsCoreBase(type); type = type.BaseType)
            {
                bool engine = SerializationRules.IsEngineType(type);
                FieldInfo[] fields = type.GetFields(SerializationRules.DeclaredInstance);
                for (int i = 0; i < fields.Length; i++)
                {
                    FieldInfo field = fields[i];
                    if (!ShouldCopy(field, engine))
                        continue;
                    object value;
                    if (TryCopy(field.GetValue(source), field.FieldType, map, engine, 0, out value))
                        field.SetValue(target, value);
                }
            }
        }

        private static bool ShouldCopy(FieldInfo field, bool engine)
        {
            if (field.IsStatic || field.IsLiteral || SerializationRules.IsNonSerialized(field) || typeof(Delegate).IsAssignableFrom(field.FieldType))
                return false;
            return engine || SerializationRules.IsSerializedField(field);
        }

        /// <summary>
        /// The value a clone gets for a field of the declared type. lenient: a stand-in field (all
        /// kinds kept, nulls stay null); otherwise Unity's rules (null strings, arrays, lists and
        /// [Serializable] classes come back empty, as after Unity's serialization).
        /// </summary>
        private static bool TryCopy(object value, Type declared, Dictionary<object, object> map, bool lenient, int depth, out object result)
        {
            result = null;

            if (value is Object || typeof(Object).IsAssignableFrom(declared))
            {
                object mapped;
                result = value != null && map.TryGetValue(value, out mapped) ? mapped : value;
                return true;
            }

            if (SerializationRules.IsSimple(declared))
            {
                result = value == null && declared == typeof(string) && !lenient ? "" : value;
                return true;
            }

            if (typeof(Delegate).IsAssignableFrom(declared) || value is Delegate)
                return false;

            if (depth > MaxDepth)
                return true;

            if (declared.IsArray)
            {
                Type element = declared.GetElementType();
                if (value == null)
                {
                    if (!lenient)
                        result = Array.CreateInstance(element, 0);
                    return true;
                }
                Array sourceArray = (Array)value;
                Array copy = Array.CreateInstance(element, sourceArray.Length);
                for (int i = 0; i < sourceArray.Length; i++)
                {
                    object item;
                    if (TryCopy(sourceArray.GetValue(i), element, map, lenient, depth + 1, out item))
                        copy.SetValue(item, i);
                }
                result = copy;
                return true;
            }

            if (SerializationRules.IsList(declared))
            {
                Type element = declared.GetGenericArguments()[0];
                if (value == null)
                {
                    if (!lenient)
                        result = Activator.CreateInstance(declared);
                    return true;
                }
                IList sourceList = (IList)value;
                IList copy = (IList)Activator.CreateInstance(declared);
                for (int i = 0; i < sourceList.Count; i++)
                {
                    object item;
                    if (TryCopy(sourceList[i], element, map, lenient, depth + 1, out item))
                        copy.Add(item);
                }
                result = copy;
                return true;
            }

            if (declared.IsValueType)
            {
                if (SerializationRules.IsEngineType(declared))
                {
                    result = value;
                    return true;
                }
                if (!declared.IsDefined(typeof(SerializableAttribute), false))
                {
                    result = value;
                    return lenient;
                }
                result = DeepCopy(value, declared, map, lenient, depth);
                return true;
            }

            // A class that is neither an engine Object nor a collection.
            if (lenient)
            {
                if (value != null && (SerializationRules.IsEngineType(value.GetType()) || value.GetType().IsDefined(typeof(SerializableAttribute), false)))
                    result = DeepCopy(value, value.GetType(), map, true, depth);
                else
                    result = value;
                return true;
            }

            if (!SerializationRules.IsSerializableType(declared))
                return false;
            result = value == null ? World.CreateInstanceOf(declared) : DeepCopy(value, declared, map, false, depth);
            return true;
        }

        /// <summary>A new instance of type whose fields are copies of value's.</summary>
        private static object DeepCopy(object value, Type type, Dictionary<object, object> map, bool lenient, int depth)
        {
            object copy = World.CreateInstanceOf(type);
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool fieldsLenient = lenient || SerializationRules.IsEngineType(t);
                FieldInfo[] fields = t.GetFields(SerializationRules.DeclaredInstance);
                for (int i = 0; i < fields.Length; i++)
                {
                    FieldInfo field = fields[i];
                    if (!ShouldCopy(field, fieldsLenient))
                        continue;
                    object item;
                    if (TryCopy(field.GetValue(value), field.FieldType, map, fieldsLenient, depth + 1, out item))
                        field.SetValue(copy, item);
                }
            }
            return copy;
        }
    }
}
