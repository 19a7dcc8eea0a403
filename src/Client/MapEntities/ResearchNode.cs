/*
 * Shows or hides every direct child of this object, using a warmup or cooldown effect when an
 * effects manager is injected. The final active state is set only after the effect finishes, and
 * only if no newer SetVisible call has started in the meantime.
 */
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    public class ResearchNode: MonoBehaviour
    {
        [Inject] private ISpecialEffectsManager _effectsManager;
        [SerializeField] private ResearchTypes[] _requiredResearch;
        /// <summary>
        /// Incremented on each SetVisible call; a pending effect callback compares its captured
        /// value with this to detect that it has been superseded.
        /// </summary>
        private int _visibilityRequest;

        public ResearchTypes[] requiredResearch => _requiredResearch;

        public void SetVisible(bool visible)
        {
            var request = ++_visibilityRequest;
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                if (child.gameObject.activeSelf == visible)
                {
                    continue;
                }

                if (_effectsManager == null)
                {
                    child.gameObject.SetActive(visible);
                    continue;
                }

                // The child is activated first so the cooldown effect on a child being hidden
                // plays on a visible object.
                child.gameObject.SetActive(true);
                var effectTarget = new WorldTransformSpecialEffectTarget(TryAddUnityTransform(child));
                var effectType = visible ? AdventureSpecialEffectType.AdventureWarmup : AdventureSpecialEffectType.AdventureCooldown;
                _effectsManager.Apply((ushort)effectType, effectTarget).Wait(() =>
                {
                    // For example, SetVisible(true) takes request 1 and SetVisible(false) then
                    // takes request 2. When the warmup ends, 1 differs from 2, so the later call
                    // decides the state.
                    if (request == _visibilityRequest)
                    {
                        child.gameObject.SetActive(visible);
                    }
                });
            }
        }

        private static UnityTransform TryAddUnityTransform(Component child)
        {
            var transform = child.gameObject.GetComponent<UnityTransform>();
            if (transform == null)
            {
                transform = child.gameObject.AddComponent<UnityTransform>();
            }

            return transform;
        }
    }
}
