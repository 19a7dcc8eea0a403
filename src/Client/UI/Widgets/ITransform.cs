using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    /// <summary>
    /// A scene object seen through its transform. Active shows or hides it; Size is the local
    /// scale.
    /// </summary>
    public interface ITransform : IPoolable
    {
        Transform MonoTransform { get; }

        Vector3 Position { get; set; }

        Vector3 LocalPosition { get; set; }

        Vector3 Size { get; set; }

        ITransform Parent { get; set; }

        T GetComponent<T>();

        T GetComponentInChildren<T>();

        /// <summary>
        /// Clones this object under the given parent, or under this object's own parent when
        /// none is given.
        /// </summary>
        ITransform Instantiate(ITransform parent = null);

        void Destroy();
    }
}
