// Stand-in for the engine's Transform: parent/child hierarchy with sibling order and a composed TRS placement.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Each Transform composes its world placement from local position, rotation and scale up the
    /// parent chain. SetParent moves it between a parent's child list and the scene roots, and
    /// reruns activation when activeInHierarchy changes.
    /// </summary>
    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentTransform;
        internal Vector3 localPositionValue = Vector3.zero;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform current = this;
                while (current.parentTransform != null)
                {
                    current = current.parentTransform;
                }
                return current;
            }
        }

        public int childCount => children.Count;

        public Vector3 localPosition
        {
            get => GetLocalPosition();
            set => SetLocalPosition(value);
        }

        public Quaternion localRotation
        {
            get => localRotationValue;
            set => localRotationValue = value;
        }

        public Vector3 localScale
        {
            get => localScaleValue;
            set => localScaleValue = value;
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue;
            set => localRotationValue = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotationValue.eulerAngles;
            set => localRotationValue = Quaternion.Euler(value);
        }

        /// <summary>
        /// Multiplies scales per axis and ignores rotation, so under a rotated parent with
        /// non-uniform scale this differs from Unity's lossyScale, which accounts for the rotation.
        /// </summary>
        public Vector3 lossyScale => parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue);

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up => rotation * Vector3.up;

        public Vector3 forward => rotation * Vector3.forward;

        internal virtual Vector3 GetLocalPosition()
        {
            return localPositionValue;
        }

        internal virtual void SetLocalPosition(Vector3 value)
        {
            localPositionValue = value;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + localRotationValue * Vector3.Scale(localScaleValue, point);
            return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
            Vector3 unrotated = Quaternion.Inverse(localRotationValue) * (inParent - localPosition);
            return new Vector3(SafeDivide(unrotated.x, localScaleValue.x), SafeDivide(unrotated.y, localScaleValue.y), SafeDivide(unrotated.z, localScaleValue.z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        private static float SafeDivide(float value, float divisor)
        {
            return divisor == 0f ? 0f : value / divisor;
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion turn = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotationValue = localRotationValue * turn;
            }
            else
            {
                rotation = turn * rotation;
            }
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self)
            {
                localRotationValue = localRotationValue * turn;
            }
            else
            {
                rotation = turn * rotation;
            }
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 direction = worldPosition - position;
            if (direction != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform || isDestroyed)
            {
                return;
            }
            for (Transform current = newParent; current != null; current = current.parentTransform)
            {
                if (current == this)
                {
                    Debug.LogError("Cannot make a Transform the child of itself or of one of its descendants.");
                    return;
                }
            }
            GameObject gameObject = owner;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            Lifecycle.BroadcastHierarchy(gameObject, "OnBeforeTransformParentChanged");
            SceneData oldScene = SceneManager.DataOf(gameObject);
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            else
            {
                SceneManager.RemoveRoot(gameObject);
            }
            parentTransform = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            else
            {
                SceneManager.AddRoot(gameObject, oldScene);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                // The kept world scale is restored by the same per-axis division, which ignores
                // the new parent's rotation, unlike Unity's reparenting under rotated non-uniform
                // scale.
                localScaleValue = new Vector3(SafeDivide(worldScale.x, parentScale.x), SafeDivide(worldScale.y, parentScale.y), SafeDivide(worldScale.z, parentScale.z));
            }
            Lifecycle.BroadcastHierarchy(gameObject, "OnTransformParentChanged");
            bool isActive = gameObject.activeInHierarchy;
            if (wasActive != isActive)
            {
                if (isActive)
                {
                    Lifecycle.Activate(gameObject);
                }
                else
                {
                    Lifecycle.Deactivate(gameObject);
                }
            }
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws the list's ArgumentOutOfRangeException here, while
            // Unity throws a UnityException saying the child is out of bounds.
            return children[index];
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform current = this; current != null; current = current.parentTransform)
            {
                if (current == parent)
                {
                    return true;
                }
            }
            return false;
        }

        public void DetachChildren()
        {
            foreach (Transform child in children.ToArray())
            {
                child.SetParent(null, true);
            }
        }

        private List<Transform> Siblings => parentTransform != null ? parentTransform.children : SceneManager.RootTransformsOf(owner);

        public int GetSiblingIndex()
        {
            return Siblings.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = Siblings;
            siblings.Remove(this);
            siblings.Insert(index < 0 ? 0 : index > siblings.Count ? siblings.Count : index, this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }
}
