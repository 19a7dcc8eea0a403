/*
 * Lets a plain GameObject act as a special-effect target by implementing the target, transform and
 * pooling interfaces. Its world position comes from the GameObject's transform, and character
 * nodes can be supplied through SetNodes. Most other members are auto-properties that only store
 * values or are empty methods, so they have no effect on the real transform or hierarchy.
 */
using System;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Effects;
using UnityEngine;

namespace SongsOfConquest.Tools.Effects
{
    public class TroopEffectPlaygroundTarget : MonoBehaviour, ISpecialEffectTarget, ITransform, IPoolable
    {
        private CharacterNodes _nodes;
        
        public Vector3 WorldPosition => transform.position;

        /// <summary>
        /// The component acts as its own ITransform, so effects reach this object's transform
        /// through it.
        /// </summary>
        public ITransform WorldTransform => this;
        
        /// <summary>
        /// Remains null until SetNodes is called.
        /// </summary>
        public ICharacterNodes CharacterNodes => _nodes;
        /// <summary>
        /// Has no setter and is never assigned here, so it always reads 0.
        /// </summary>
        public int TargetId { get; }
        public int EffectTeamId { get; set; }
        public void SetNodes(CharacterNodes nodes)
        {
            _nodes = nodes;
        }
        
        public bool Active { get; set; } = false;
        public Action OnWasDestroyed { get; set; }
        public string Name { get; set; }
        public Transform MonoTransform => transform;
        public Vector3 LocalPosition { get; set; }
        /// <summary>
        /// Position and LocalPosition only store values; moving effects should use WorldPosition or
        /// MonoTransform, which read the real transform.
        /// </summary>
        public Vector3 Position { get; set; }
        public Vector3 Size { get; set; }
        public Vector3 Scale { get; set; }
        public Quaternion Rotation { get; set; }
        public Quaternion LocalRotation { get; set; }
        public Vector3 Forward { get; }
        public void MakeLastSibling()
        {
        }

        public void MakeFirstSibling()
        {
        }

        public void SetSiblingIndex(int index)
        {
        }

        public void Recolor(ColorCollection collection, bool includeChildren = true)
        {
        }

        public void Recolor(Color primary, Color secondary, Color tertiary, bool includeChildren = true)
        {
        }

        public void Destroy()
        {
        }

        public void DestroyAllChildren(bool onlyDestroyActive = false)
        {
        }

        public int ChildCount { get; }
        public ITransform Parent { get; set; }
        T ITransform.GetComponent<T>()
        {
            // Explicit interface methods forward to Unity's component lookup on this GameObject.
            return base.GetComponent<T>();
        }

        T ITransform.GetComponentInChildren<T>()
        {
            return base.GetComponentInChildren<T>();
        }

        /// <summary>
        /// Always returns null, so callers that clone targets through ITransform get nothing back.
        /// </summary>
        public ITransform Instantiate(ITransform parent = null)
        {
            return null;
        }
    }
    
}
