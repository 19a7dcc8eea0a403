/*
 * Shows or hides each direct child from the broken state, inverted when the mode is
 * ShowIfNotBroken, optionally playing a special effect on each child.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    public class IsBrokenNode : MonoBehaviour, IIsBrokenNode
    {
        [Inject] private ISpecialEffectsManager _effectsManager;

        private enum Mode
        {
            ShowIfBroken,
            ShowIfNotBroken
        }

        [SerializeField] private Mode _mode;

        [SerializeField] private AdventureSpecialEffectType _showEffect = AdventureSpecialEffectType.IdempotensyAppear;
        [SerializeField] private AdventureSpecialEffectType _hideEffect = AdventureSpecialEffectType.IdempotensyDisappear;
        
        public void SetIsBroken(bool isFortified, bool animate)
        {
            switch (_mode)
            {
                case Mode.ShowIfBroken:
                    SetVisible(isFortified, animate);
                    break;
                case Mode.ShowIfNotBroken:
                    SetVisible(!isFortified, animate);
                    break;
            }
        }

        private void SetVisible(bool visible, bool shouldAnimate)
        {
            for (var i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                // Children already in the requested state are skipped, so repeated calls start no
                // new effects.
                if (child.gameObject.activeSelf != visible)
                {
                    // Without animation, or with no effects manager injected, the child switches
                    // immediately.
                    if (!shouldAnimate || _effectsManager == null)
                    {
                        child.gameObject.SetActive(visible);
                    }
                    else
                    {
                        // The child is activated even when hiding so the hide effect plays on a
                        // visible object, and the callback then applies this call's own visible
                        // value. Example: visible false on an active child plays the hide effect
                        // and deactivates it afterwards.
                        child.gameObject.SetActive(true);

                        var target = new WorldTransformSpecialEffectTarget(TryAddUnityTransform(child));
                        var effect = visible ? _showEffect : _hideEffect;

                        _effectsManager.Apply((ushort) effect, target).Wait(() => { child.gameObject.SetActive(visible); });
                    }
                }
            }
        }

        private UnityTransform TryAddUnityTransform(Transform child)
        {
            var unityTransform = child.gameObject.GetComponent<UnityTransform>();
            // Adds a UnityTransform on first use; later calls reuse it.
            if (unityTransform == null) unityTransform = child.gameObject.AddComponent<UnityTransform>();
            return unityTransform;
        }
    }
}
