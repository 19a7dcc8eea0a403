// Stand-in for the engine's ScriptableObject: a data object created in code, with its serialized fields initialised.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's CreateInstance, this also gives null serialized fields placeholder objects
    /// when EngineLoop.FillPlaceholders is set.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
            {
                Debug.LogError("Instance of " + type + " couldn't be created because it is not a concrete ScriptableObject type.");
                return null;
            }
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            if (EngineLoop.FillPlaceholders)
            {
                Placeholders.Fill(instance, null);
            }
            Messages.Send(instance, "Awake");
            Messages.Send(instance, "OnEnable");
            return instance;
        }
    }
}
