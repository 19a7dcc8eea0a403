// Stand-in for the engine's serializer: fills serialized fields with placeholder data and clones objects for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Which fields the engine would serialize: [SerializeField] or public, instance, writable, of a serializable type.
    internal static class SerializedFields
    {
        /// <summary>
        /// Unity never fills references this way: Placeholders gives null GameObject, Component and
        /// ScriptableObject fields new blank objects and then runs any Prefabs action, where Unity
        /// leaves unassigned references null. Cloner builds the copied hierarchy first, recording
        /// each source object and its copy in a map. Only after that does it copy each component's
        /// serialized fields, so references into the source hierarchy can point to their copies.
        /// </summary>
        private static readonly Dictionary<Type, FieldInfo[]> cache = new Dictionary<Type, FieldInfo[]>();

        public static FieldInfo[] Of(Type type)
        {
            if (cache.TryGetValue(type, out FieldInfo[] fields))
            {
                return fields;
            }
            List<FieldInfo> found = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type current = type; current != null && current != typeof(object) && current != typeof(Object); current = current.BaseType)
            {
                foreach (FieldInfo field in current.GetFields(flags))
                {
                    if (IsSerialized(field))
                    {
                        found.Add(field);
                    }
                }
            }
            fields = found.ToArray();
            cache[type] = fields;
            return fields;
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
            {
                return false;
            }
            return IsSerializableType(field.FieldType, true);
        }

        public static bool IsSerializableType(Type type, bool allowCollection)
        {
            if (type.IsPointer || type.IsByRef || typeof(Delegate).IsAssignableFrom(type) || type.IsInterface)
            {
                return false;
            }
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return allowCollection && type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), false);
            }
            if (IsList(type))
            {
                return allowCollection && IsSerializableType(type.GetGenericArguments()[0], false);
            }
            if (type.Assembly == typeof(object).Assembly)
            {
                return false;
            }
            // Any struct outside the core library counts as serializable here even without
            // [Serializable], while Unity needs that attribute on a custom struct, so this stub
            // fills and copies structs that Unity would skip.
            return type.IsValueType || type.IsDefined(typeof(SerializableAttribute), false);
        }

        public static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        public static bool IsPlainSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.IsArray && type != typeof(string) && !IsList(type)
                && !typeof(Object).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly
                && type.IsDefined(typeof(SerializableAttribute), false);
        }
    }

    // Gives null serialized fields placeholder values, standing in for scene and prefab data.
    // A type already on the way down (or a chain deeper than MaxDepth) is left null, so filling always ends.
    internal static class Placeholders
    {
        private const int MaxDepth = 10;
        private static readonly List<Type> chain = new List<Type>();

        // The length of a serialized array that the loaded scene's data (its objects and prefabs) fills, by "Owner/field"
        // (the owner's class name, "Outer+Inner" for a nested class): that many blank placeholders instead of an empty array.
        public static Dictionary<string, int> ArraySizes = new Dictionary<string, int>();

        // The parts of the game's prefabs and assets that the code finds without a field (child objects, components of an abstract type), by the class's name: added to each object of that class once its fields are filled.
        public static Dictionary<string, Action<Object>> Prefabs = new Dictionary<string, Action<Object>>();

        private static string OwnerName(Type type) => type.IsNested ? OwnerName(type.DeclaringType) + "+" + type.Name : type.Name;

        public static void Fill(Object target, GameObject host)
        {
            chain.Add(target.GetType());
            try
            {
                FillFields(target, host);
            }
            finally
            {
                chain.RemoveAt(chain.Count - 1);
            }
            if (Prefabs.TryGetValue(OwnerName(target.GetType()), out Action<Object> parts))
            {
                parts(target);
            }
        }

        private static void FillFields(object target, GameObject host)
        {
            foreach (FieldInfo field in SerializedFields.Of(target.GetType()))
            {
                object current = field.GetValue(target);
                if (current != null && SerializedFields.IsPlainSerializableClass(field.FieldType) && !chain.Contains(field.FieldType) && chain.Count < MaxDepth)
                {
                    // A serializable object that the class creates itself is filled like a new one.
                    chain.Add(field.FieldType);
                    try
                    {
                        FillFields(current, host);
                    }
                    finally
                    {
                        chain.RemoveAt(chain.Count - 1);
                    }
                    continue;
                }
                if (current != null && field.FieldType.IsValueType && !field.FieldType.IsPrimitive && !field.FieldType.IsEnum && !chain.Contains(field.FieldType) && chain.Count < MaxDepth)
                {
                    // A serializable struct's own fields are filled too; the filled copy is stored back.
                    chain.Add(field.FieldType);
                    try
                    {
                        FillFields(current, host);
                        field.SetValue(target, current);
                    }
                    finally
                    {
                        chain.RemoveAt(chain.Count - 1);
                    }
                    continue;
                }
                if (field.FieldType.IsValueType || current != null)
                {
                    continue;
                }
                object value = field.FieldType.IsArray && ArraySizes.TryGetValue(OwnerName(target.GetType()) + "/" + field.Name, out int count)
                    ? Sized(field.FieldType.GetElementType(), field.Name, host, count)
                    : Create(field.FieldType, field.Name, host);
                if (value != null)
                {
                    field.SetValue(target, value);
                }
            }
        }

        // An array that scene data fills: that many blank placeholders of its element type.
        public static Array Sized(Type elementType, string name, GameObject host, int count)
        {
            Array array = Array.CreateInstance(elementType, count);
            for (int i = 0; i < count; i++)
            {
                array.SetValue(Create(elementType, name + i, host), i);
            }
            return array;
        }

        private static object Create(Type type, string name, GameObject host)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (SerializedFields.IsList(type))
            {
                return Activator.CreateInstance(type);
            }
            if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters || chain.Contains(type) || chain.Count >= MaxDepth
                || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour))
            {
                return null;
            }
            // A null GameObject field gets a new blank object, a child of the host or a loose
            // asset-store object, where Unity would keep the unassigned reference null.
            if (type == typeof(GameObject))
            {
                GameObject blank = NewChild(name, host, false);
                blank.blankPlaceholder = true;
                blank.blankPrefab = name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase);
                return blank;
            }
            // A null Component field likewise gets a new blank child object carrying that
            // component, instead of the null Unity would leave.
            if (typeof(Component).IsAssignableFrom(type))
            {
                bool rect = type == typeof(RectTransform) || type == typeof(Transform) || Lifecycle.RequiredComponents(type).Contains(typeof(RectTransform));
                GameObject child = NewChild(name, host, rect);
                // Its object is blank art too: it carries any other component the code asks of it.
                child.blankPlaceholder = true;
                child.blankPrefab = name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase);
                return typeof(Transform).IsAssignableFrom(type) ? child.transform : child.AddComponent(type);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                // A null ScriptableObject field gets a fresh instance, which Unity never creates
                // for an unassigned reference.
                return ScriptableObject.CreateInstance(type);
            }
            if (SerializedFields.IsPlainSerializableClass(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object instance = Activator.CreateInstance(type, true);
                chain.Add(type);
                try
                {
                    FillFields(instance, host);
                }
                finally
                {
                    chain.RemoveAt(chain.Count - 1);
                }
                return instance;
            }
            return null;
        }

        // Without a host (a scriptable object's fields), the placeholder is a prefab-like object outside every scene.
        private static GameObject NewChild(string name, GameObject host, bool rect)
        {
            if (host == null)
            {
                return new GameObject(name, rect, null, SceneManager.AssetStore);
            }
            return new GameObject(name, rect, host.transform, null);
        }
    }

    // Instantiate: copies a hierarchy (or a scriptable object) with its serialized state, remapping internal references.
    internal static class Cloner
    {
        private const int MaxDepth = 10;

        public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (!(original is GameObject) && !(original is Component))
            {
                return CloneAsset(original);
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<(Component Source, Component Copy)> pairs = new List<(Component, Component)>();
            GameObject root = CopyHierarchy(source, null, map, pairs);
            root.name = source.name + "(Clone)";
            foreach ((Component sourceComponent, Component copy) in pairs)
            {
                (sourceComponent as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                CopyFields(sourceComponent, copy, map, 0);
                (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            }
            Transform rootTransform = root.transform;
            if (parent != null)
            {
                SceneManager.RemoveRoot(root);
                rootTransform.parentTransform = parent;
                parent.children.Add(rootTransform);
            }
            if (position.HasValue)
            {
                rootTransform.position = position.Value;
                rootTransform.rotation = rotation.Value;
            }
            else if (parent == null || worldSpace)
            {
                rootTransform.position = source.transform.position;
                rootTransform.rotation = source.transform.rotation;
            }
            root.SetActiveSilently(source.activeSelf);
            Lifecycle.Activate(root);
            return map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            GameObject copy = new GameObject(source.name, source.transform is RectTransform, parent, null);
            if (parent == null)
            {
                copy.SetActiveSilently(false);
            }
            else
            {
                copy.SetActiveSilently(source.activeSelf);
            }
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.hideFlags = source.hideFlags;
            copy.blankPlaceholder = source.blankPlaceholder;
            copy.blankPrefab = parent != null && source.blankPrefab;
            map[source] = copy;
            map[source.transform] = copy.transform;
            CopyTransform(source.transform, copy.transform);
            foreach (Component component in source.components)
            {
                if (component is Transform || !Object.IsAlive(component))
                {
                    continue;
                }
                Component clone = Lifecycle.Create(component.GetType());
                if (clone == null)
                {
                    continue;
                }
                Lifecycle.Attach(copy, clone);
                if (component is Behaviour behaviour)
                {
                    ((Behaviour)clone).SetEnabledSilently(behaviour.enabled);
                }
                map[component] = clone;
                pairs.Add((component, clone));
            }
            foreach (Transform child in source.transform.children.ToArray())
            {
                CopyHierarchy(child.owner, copy.transform, map, pairs);
            }
            return copy;
        }

        private static void CopyTransform(Transform source, Transform copy)
        {
            copy.localRotation = source.localRotation;
            copy.localScale = source.localScale;
            if (source is RectTransform sourceRect && copy is RectTransform copyRect)
            {
                copyRect.anchorMin = sourceRect.anchorMin;
                copyRect.anchorMax = sourceRect.anchorMax;
                copyRect.pivot = sourceRect.pivot;
                copyRect.sizeDelta = sourceRect.sizeDelta;
                copyRect.anchoredPosition3D = sourceRect.anchoredPosition3D;
            }
            else
            {
                copy.localPositionValue = source.localPositionValue;
            }
        }

        // Any other object (scriptable object, material, mesh...): a memberwise copy whose collections are copied too.
        private static Object CloneAsset(Object original)
        {
            Type type = original.GetType();
            Object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? (Object)Activator.CreateInstance(type, true)
                : Object.Register((Object)RuntimeHelpers.GetUninitializedObject(type));
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [original] = copy };
            for (Type current = type; current != typeof(Object); current = current.BaseType)
            {
                foreach (FieldInfo field in current.GetFields(flags))
                {
                    field.SetValue(copy, CopyCollection(field.GetValue(original)));
                }
            }
            (original as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            CopyFields(original, copy, map, 0);
            (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject)
            {
                Messages.Send(copy, "Awake");
                Messages.Send(copy, "OnEnable");
            }
            return copy;
        }

        private static object CopyCollection(object value)
        {
            if (value is Array array)
            {
                return array.Clone();
            }
            Type type = value?.GetType();
            if (type == null || !type.IsGenericType)
            {
                return value;
            }
            Type definition = type.GetGenericTypeDefinition();
            Type[] arguments = type.GetGenericArguments();
            Type source = definition == typeof(Dictionary<,>) ? typeof(IDictionary<,>).MakeGenericType(arguments)
                : definition == typeof(List<>) || definition == typeof(HashSet<>) ? typeof(IEnumerable<>).MakeGenericType(arguments)
                : null;
            return source == null ? value : type.GetConstructor(new[] { source }).Invoke(new[] { value });
        }

        private static void CopyFields(object source, object copy, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo field in SerializedFields.Of(source.GetType()))
            {
                field.SetValue(copy, CopyValue(field.GetValue(source), map, depth));
            }
        }

        // Serialized data is copied by value: collections and plain serializable classes are new; object references remap.
        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object reference:
                    return map.TryGetValue(reference, out Object mapped) ? mapped : reference;
                case string _:
                    return value;
                case Array array when array.Rank == 1:
                    Array arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map, depth), i);
                    }
                    return arrayCopy;
            }
            Type type = value.GetType();
            if (SerializedFields.IsList(type))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map, depth));
                }
                return list;
            }
            // Past MaxDepth levels the source instance is returned and shared with the copy,
            // whereas Unity stops serializing at its depth limit, so its copy would not reach that
            // object.
            if (SerializedFields.IsPlainSerializableClass(type) && depth < MaxDepth)
            {
                object instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, instance, map, depth + 1);
                return instance;
            }
            // A struct comes back as a whole value, so any list, array or class inside it stays
            // shared with the source, where Unity's serialization copies those too.
            return value;
        }
    }
}
