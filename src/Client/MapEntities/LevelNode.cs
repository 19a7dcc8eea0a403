/*
 * Shows or hides its child objects depending on whether the new level is in the serialized list of
 * visible levels. Children already in the wanted state are skipped. Without animation, or without
 * an effects manager, children switch at once. Otherwise each child is activated, given a
 * UnityTransform if it has none, and a tower or tower-removal effect plays before the child takes
 * its final state.
 */
using System.Linq;
using Cysharp.Threading.Tasks;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Effects;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    public class LevelNode : MonoBehaviour, ILevelNode
    {
        [SerializeField, FormerlySerializedAs("IsVisibleAtLevels")] private int[] _visibleAtLevels;

        [InjectOptional] private ISpecialEffectsManager _effectsManager;

        public void SetLevel(int oldLevel, int newLevel)
        {
            var visible = _visibleAtLevels.Contains(newLevel);

            // A negative old level is treated as no previous level, so the first assignment
            // switches children without animation.
            SetVisible(visible, oldLevel >= 0);
        }

        private void SetVisible(bool visible, bool shouldAnimate)
        {
            for (var i = 0; i < transform.childCount; ++i)
            {
                var child = transform.GetChild(i);
                if (child.gameObject.activeSelf == visible)
                {
                    continue;
                }
                if (!shouldAnimate || _effectsManager == null)
                {
                    child.gameObject.SetActive(visible);
                    continue;
                }

                if (_effectsManager == null)
                {
                    continue;
                }

                // The child is switched on even when it is being hidden, so the removal effect can
                // be seen; the completion callback then sets its final state.
                child.gameObject.SetActive(true);

                ITransform worldTransform = TryAddUnityTransform(child);
                var effect = visible ? (ushort)AdventureSpecialEffectType.EffectTower : (ushort)AdventureSpecialEffectType.EffectTowerRemove;

                _effectsManager.Apply(effect, new WorldTransformSpecialEffectTarget(worldTransform), false)
                    .Wait(() =>
                    {
                        // The child or its object may have been destroyed while the effect was
                        // running.
                        if (child != null && child.gameObject != null)
                        {
                            child.gameObject.SetActive(visible);
                        }
                    });
            }
        }

        private UnityTransform TryAddUnityTransform(Transform child)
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
