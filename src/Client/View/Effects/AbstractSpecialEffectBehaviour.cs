using System;
using System.Collections;
using System.Collections.Generic;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>
    /// Base of every special effect prefab: shows itself on its targets, reports each hit through
    /// OnDamage, reports the end through OnComplete and then destroys itself.
    /// </summary>
    public abstract class AbstractSpecialEffectBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The character node an effect, or a part of it, is placed at.
        /// </summary>
        public enum CharacterEffectNode
        {
            Root,
            Feet,
            FeetCenter,
            Torso,
            NotificationTopRight
        }

        [SerializeField] protected float _duration = 1f;
        [SerializeField] protected float _destroyDelay = 1f;
        [SerializeField] protected bool _useDamageTrigger = true;
        [SerializeField] protected float _damageTriggerDelay;
        [SerializeField] protected bool _isLooping;
        [SerializeField] protected AbstractSpecialEffectFlipper[] _flippables = new AbstractSpecialEffectFlipper[0];
        [SerializeField] protected CharacterEffectNodePositioner[] _characterEffectNodePositioners = new CharacterEffectNodePositioner[0];

        public Action<ISpecialEffectTarget> OnDamage { get; set; }
        public Action OnComplete { get; set; }

        public bool IsLooping => _isLooping;

        public abstract void Show(List<ISpecialEffectTarget> targets, bool isFlipped);

        public virtual void Show(ISpecialEffectTarget target, bool isFlipped)
        {
            Show(new List<ISpecialEffectTarget> { target }, isFlipped);
        }

        /// <summary>
        /// Stops the effect at once; it still reports its end so that nothing waits on it.
        /// </summary>
        public virtual void Hide()
        {
            StopAllCoroutines();
            Action onComplete = OnComplete;
            OnComplete = null;
            onComplete.SafeInvoke();
            Destroy(gameObject);
        }

        protected void Flip(bool isFlipped, AbstractSpecialEffectFlipper[] flippables)
        {
            foreach (AbstractSpecialEffectFlipper flippable in flippables)
            {
                if (flippable != null)
                {
                    flippable.Flip(isFlipped);
                }
            }
        }

        protected IEnumerator OnCompleteRoutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            Action onComplete = OnComplete;
            OnComplete = null;
            onComplete.SafeInvoke();
        }

        protected IEnumerator DestroyRoutine(float delay)
        {
            yield return new WaitForSeconds(delay);
            Destroy(gameObject);
        }

        protected IEnumerator DelayOnHitRoutine(float delay, ISpecialEffectTarget target)
        {
            yield return new WaitForSeconds(delay);
            OnDamage.SafeInvoke(target);
        }

        /// <summary>
        /// Root is the target's own transform; the other nodes come from its character nodes.
        /// Returns null when the target has neither.
        /// </summary>
        protected Transform GetNodeTransform(ISpecialEffectTarget target, CharacterEffectNode node)
        {
            Transform root = target.WorldTransform?.MonoTransform;
            ICharacterNodes nodes = target.CharacterNodes;
            if (node == CharacterEffectNode.Root || nodes == null)
            {
                return root;
            }

            switch (node)
            {
                case CharacterEffectNode.Feet:
                    return nodes.FeetNode;
                case CharacterEffectNode.FeetCenter:
                    return nodes.FeetCenterNode;
                case CharacterEffectNode.Torso:
                    return nodes.TorsoNode;
                case CharacterEffectNode.NotificationTopRight:
                    return nodes.NotificationTopRightNode;
                default:
                    return root;
            }
        }
    }

    /// <summary>
    /// A part of an effect that mirrors itself when the effect is played facing the other way.
    /// </summary>
    public abstract class AbstractSpecialEffectFlipper : MonoBehaviour
    {
        public abstract void Flip(bool isFlipped);
    }

    /// <summary>
    /// A part of an effect that is moved onto one character node of the target.
    /// </summary>
    public class CharacterEffectNodePositioner : MonoBehaviour
    {
        [SerializeField] private AbstractSpecialEffectBehaviour.CharacterEffectNode _characterEffectNode;

        public AbstractSpecialEffectBehaviour.CharacterEffectNode CharacterEffectNode => _characterEffectNode;
    }

    /// <summary>
    /// The effects a scene can play, each found by its numeric id.
    /// </summary>
    public interface ISpecialEffectsManager
    {
        Async Apply(ushort effectId, Vector3 position, bool flip = false);
        Async Apply(ushort effectId, ISpecialEffectTarget target, bool flip = false);
        Async Apply(ushort effectId, List<ISpecialEffectTarget> targets, bool flip = false);
    }
}
