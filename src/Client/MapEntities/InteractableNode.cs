/*
 * Shows or hides the children of this object from an interactable state, inverted when the mode is
 * ShowIfNotInteractable. Visibility is applied by setting each direct child's active state and the
 * alpha of the sprite renderers found beneath this object. When animation is requested, a show or
 * hide special effect plays on this object's transform first.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Effects;
using SongsOfConquest.Common;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.MapEntities
{
    public class InteractableNode : MonoBehaviour, IInteractableNode
    {
        [Inject] private ISpecialEffectsManager _effectsManager;

        private enum Mode
        {
            ShowIfInteractable,
            ShowIfNotInteractable
        }

        /// <summary>
        /// Defaults to ShowIfInteractable, the enum's first member.
        /// </summary>
        [SerializeField] private Mode _mode;

        [SerializeField] private AdventureSpecialEffectType _showEffect = AdventureSpecialEffectType.IdempotensyAppear;
        [SerializeField] private AdventureSpecialEffectType _hideEffect = AdventureSpecialEffectType.IdempotensyDisappear;

        /// <summary>
        /// Read inside the effect callback, so if a later call changes visibility before an earlier
        /// effect finishes, that callback applies the latest value rather than its own.
        /// </summary>
        private bool _visible;

        public void SetInteractable(bool visible, bool animate)
        {
            switch (_mode)
            {
                case Mode.ShowIfInteractable:
                    SetVisible(visible, animate);
                    break;
                case Mode.ShowIfNotInteractable:
                    SetVisible(!visible, animate);
                    break;
            }
        }

        private void SnapChildrenAlpha(float alpha)
        {
            // Without includeInactive, sprites on inactive children are not found and keep their
            // alpha.
            var spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
            foreach (var spriteRenderer in spriteRenderers)
            {
                if (spriteRenderer != null)
                {
                    var color = spriteRenderer.color;
                    color = new Color(color.r, color.g, color.b, alpha);
                    spriteRenderer.color = color;
                }
            }
        }

        private void SetVisible(bool visible, bool shouldAnimate)
        {
            _visible = visible;

            var transform = this.transform;
            var target = GetEffectTarget(transform);

            if (shouldAnimate)
            {
                var effect = _visible ? _showEffect : _hideEffect;
                // When showing, children are made active and opaque first so the effect plays on
                // visible children; alpha and active state are snapped again after the effect
                // finishes so they end fully shown or hidden.
                if (_visible)
                {
                    SetChildrenActive(true);
                    SnapChildrenAlpha(1);
                }
                // When hiding, children stay active and opaque while the hide effect plays and are
                // set to alpha 0 and deactivated only once it completes.
                _effectsManager.Apply((ushort) effect, target).Wait(() =>
                {
                    SnapChildrenAlpha(_visible ? 1 : 0);
                    SetChildrenActive(_visible);
                });
            }
            else
            {
                SnapChildrenAlpha(_visible ? 1 : 0);
                SetChildrenActive(_visible);
            }
        }

        private void SetChildrenActive(bool active)
        {
            // Only direct children are toggled, never this object, so the node itself stays active
            // and can still be found by its controller.
            foreach (Transform child in transform)
                child.gameObject.SetActive(active);
        }

        private WorldTransformSpecialEffectTarget GetEffectTarget(Transform transform)
        {
            var unityTransform = transform.gameObject.GetComponent<UnityTransform>();
            // Adds a UnityTransform to this object on first use so the effect has a target; later
            // calls reuse it.
            if (unityTransform == null) unityTransform = transform.gameObject.AddComponent<UnityTransform>();
            return new WorldTransformSpecialEffectTarget(unityTransform);
        }

    }
}
