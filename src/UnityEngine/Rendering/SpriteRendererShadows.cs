/*
 * Copies the shadow casting and receiving settings onto the first SpriteRenderer found on this
 * object or its children, each time it starts or is enabled.
 */
using UnityEngine;

namespace UnityEngine.Rendering
{
    public class SpriteRendererShadows : MonoBehaviour
    {
        public bool ReceiveShadows;
        public ShadowCastingMode ShadowCastingMode = ShadowCastingMode.On;

        public void Start()
        {
            Refresh();
        }
        public void OnEnable()
        {
            Refresh();
        }
        private void Refresh()
        {
            // The renderer can sit on a child, and without one the component does nothing.
            var spriteRenderer = GetComponentInChildren<SpriteRenderer>();
            if (spriteRenderer == null)
            {
                return;
            }

            spriteRenderer.shadowCastingMode = ShadowCastingMode;
            spriteRenderer.receiveShadows = ReceiveShadows;
        }
    }

}
