// Stand-in for the engine's Object: base of every engine object, tracks live objects, destroys, clones and finds them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly HashSet<Object> LiveObjects = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        private static int nextInstanceId;

        private int instanceId;
        private string objectName = "";
        internal bool isDestroyed;
        internal bool isDestroying;

        public Object()
        {
            Register(this);
        }

        // Gives an object created without its constructor an identity and tracks it.
        internal static Object Register(Object obj)
        {
            obj.instanceId = --nextInstanceId;
            obj.objectName ??= "";
            LiveObjects.Add(obj);
            return obj;
        }

        public string name
        {
            get => this is Component component && component.owner != null ? component.owner.name : objectName;
            set
            {
                if (this is Component component && component.owner != null)
                {
                    component.owner.name = value;
                }
                else
                {
                    objectName = value ?? "";
                }
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return isDestroyed;
            }
            return other is Object otherObject && this == otherObject;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        internal static bool IsAlive(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.isDestroyed;
        }

        public static implicit operator bool(Object obj)
        {
            return IsAlive(obj);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = IsAlive(a);
            bool bAlive = IsAlive(b);
            if (ReferenceEquals(b, null))
            {
                return !aAlive;
            }
            if (ReferenceEquals(a, null))
            {
                return !bAlive;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Clone(original, parent, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, null, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Clone(original, parent, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true, position, rotation);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj))
            {
                Lifecycle.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, which destroys any live object. Unity
        /// refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsAlive(obj))
            {
                Lifecycle.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsAlive(gameObject))
            {
                return;
            }
            if (gameObject.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            SceneManagement.SceneManager.MoveToDontDestroyOnLoad(gameObject);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T), false);
        }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            return (T)FindObjectOfType(typeof(T), includeInactive);
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectOfType(type, false);
        }

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            return Find(type, includeInactive).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Find(typeof(T), false).Cast<T>().ToArray();
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            return Find(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return FindObjectsOfType(type, false);
        }

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            List<Object> found = Find(type, includeInactive).ToList();
            Type elementType = typeof(Object).IsAssignableFrom(type) ? type : typeof(Object);
            Object[] result = (Object[])Array.CreateInstance(elementType, found.Count);
            found.CopyTo(result);
            return result;
        }

        // Scene objects in hierarchy order, then other live objects (scriptable objects) of the type.
        private static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (GameObject root in SceneManagement.SceneManager.AllRootObjects())
            {
                foreach (GameObject gameObject in root.SelfAndDescendants())
                {
                    if (!includeInactive && !gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    if (type.IsInstanceOfType(gameObject))
                    {
                        yield return gameObject;
                    }
                    foreach (Component component in gameObject.components.ToArray())
                    {
                        if (type.IsInstanceOfType(component) && IsAlive(component))
                        {
                            yield return component;
                        }
                    }
                }
            }
            if (!typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type))
            {
                foreach (Object obj in LiveObjects.ToArray())
                {
                    if (!(obj is GameObject) && !(obj is Component) && type.IsInstanceOfType(obj) && IsAlive(obj))
                    {
                        yield return obj;
                    }
                }
            }
        }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }
}
