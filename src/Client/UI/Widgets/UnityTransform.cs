/*
 * Exposes a scene object through ITransform by forwarding each member to its Transform or
 * GameObject, so code holding only the interface can move, reparent, clone and destroy it.
 */
using UnityEngine;

namespace SongsOfConquest.Client.UI
{
    // ITransform over a plain scene object.
    public class UnityTransform : MonoBehaviour, ITransform
    {
        public bool Active
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        public Transform MonoTransform => transform;

        public Vector3 Position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Vector3 LocalPosition
        {
            get => transform.localPosition;
            set => transform.localPosition = value;
        }

        public Vector3 Size
        {
            get => transform.localScale;
            set => transform.localScale = value;
        }

        public ITransform Parent
        {
            get => transform.parent != null ? transform.parent.GetComponent<ITransform>() : null;
            // worldPositionStays is false, so local position, rotation and scale are kept and the
            // world position follows the new parent. A null value detaches the object to the scene
            // root.
            set => transform.SetParent(value != null ? value.GetComponent<Transform>() : null, false);
        }

        T ITransform.GetComponent<T>()
        {
            return GetComponent<T>();
        }

        T ITransform.GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>();
        }

        public ITransform Instantiate(ITransform parent = null)
        {
            // Without a parent the copy goes under this object's own parent, so by default it
            // becomes a sibling of the original.
            var parentTransform = parent != null ? parent.GetComponent<Transform>() : transform.parent;
            return Instantiate(this, parentTransform);
        }

        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
