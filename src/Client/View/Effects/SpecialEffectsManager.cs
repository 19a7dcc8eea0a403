using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>
    /// The special effects a scene can play, by effect id.
    /// </summary>
    public interface ISpecialEffectsManifest
    {
        /// <summary>
        /// Null when the manifest has no effect with that id.
        /// </summary>
        AbstractSpecialEffectBehaviour GetPrefab(ushort effectId);
    }

    /// <summary>
    /// The asset listing a scene's special effects.
    /// </summary>
    public class SpecialEffectsManifest : ScriptableObject, ISpecialEffectsManifest
    {
        [Serializable]
        public class Entry
        {
            public ushort Id;
            public AbstractSpecialEffectBehaviour Prefab;
        }

        [SerializeField] private List<Entry> _entries = new List<Entry>();

        public AbstractSpecialEffectBehaviour GetPrefab(ushort effectId)
        {
            foreach (Entry entry in _entries)
            {
                if (entry != null && entry.Id == effectId)
                {
                    return entry.Prefab;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Plays a scene's special effects from its manifest, creating them through the container.
    /// An id the manifest does not know plays nothing: its hits and its end are reported at once.
    /// </summary>
    public class SpecialEffectsManager : ISpecialEffectsManager
    {
        private readonly DiContainer _container;
        private readonly ISpecialEffectsManifest _manifest;
        private readonly List<(AbstractSpecialEffectBehaviour effect, List<ISpecialEffectTarget> targets)> _looping = new List<(AbstractSpecialEffectBehaviour, List<ISpecialEffectTarget>)>();

        public SpecialEffectsManager(DiContainer container, ISpecialEffectsManifest manifest)
        {
            _container = container;
            _manifest = manifest;
        }

        /// <summary>
        /// Raised with the target id of every target an effect hits.
        /// </summary>
        public event Action<int> OnSpecialEffectDamage;

        /// <summary>
        /// Raised with the effect id when an effect ends.
        /// </summary>
        public event Action<ushort> OnSpecialEffectComplete;

        public Async Apply(ushort effectId, Vector3 position, bool flip = false)
        {
            return Apply(effectId, new WorldPositionSpecialEffectTarget(position), flip);
        }

        public Async Apply(ushort effectId, ISpecialEffectTarget target, bool flip = false)
        {
            return Apply(effectId, new List<ISpecialEffectTarget> { target }, flip);
        }

        public Async Apply(ushort effectId, List<ISpecialEffectTarget> targets, bool flip = false)
        {
            var done = new Async();
            AbstractSpecialEffectBehaviour prefab = _manifest?.GetPrefab(effectId);
            if (prefab == null)
            {
                foreach (ISpecialEffectTarget target in targets)
                {
                    HandleDamage(target);
                }
                OnSpecialEffectComplete?.Invoke(effectId);
                done.Complete();
                return done;
            }

            var effect = _container.InstantiatePrefabForComponent<AbstractSpecialEffectBehaviour>(prefab, null);
            var entry = (effect, targets);
            if (effect.IsLooping)
            {
                _looping.Add(entry);
            }
            effect.OnDamage = HandleDamage;
            effect.OnComplete = () =>
            {
                _looping.Remove(entry);
                OnSpecialEffectComplete?.Invoke(effectId);
                done.Complete();
            };
            effect.Show(targets, flip);
            return done;
        }

        /// <summary>
        /// Ends every looping effect that is playing on the target.
        /// </summary>
        public void RemoveAllLoopingEffects(ISpecialEffectTarget target)
        {
            if (target == null)
            {
                return;
            }

            foreach (var entry in _looping.ToArray())
            {
                if (entry.targets.Contains(target) && entry.effect != null)
                {
                    entry.effect.Hide();
                }
            }
        }

        private void HandleDamage(ISpecialEffectTarget target)
        {
            if (target != null)
            {
                OnSpecialEffectDamage?.Invoke(target.TargetId);
            }
        }
    }
}
