using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Common.Utilities
{
    /// <summary>
    /// Something a manifest lists; its id is unique within that manifest.
    /// </summary>
    public interface IManifestableObject
    {
        ushort Id { get; }
    }

    /// <summary>
    /// A data asset that a manifest lists by id.
    /// </summary>
    public abstract class ManifestableObject : ScriptableObject, IManifestableObject
    {
        [SerializeField] private ushort _id;

        public ushort Id => _id;
    }

    /// <summary>
    /// A data asset listing the objects of one kind; subclasses look them up by id. Asset names
    /// double as enum names for the ids, with the part StripNameForEnum removes taken out.
    /// </summary>
    public abstract class AbstractManifest<T> : ScriptableObject where T : ManifestableObject
    {
        [SerializeField] protected List<T> _objects = new List<T>();

        protected abstract string StripNameForEnum(string enumName);
    }
}
