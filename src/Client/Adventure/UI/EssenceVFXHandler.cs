/*
 * Drives a short-lived essence particle effect: Setup tints the particles with the highlight color
 * of the given essence, places the effect at a UI position and schedules its own destruction.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class EssenceVFXHandler : MonoBehaviour
    {
        [SerializeField] private ParticleSystem essenceParticleSystem;
        [SerializeField] private RectTransform rectTransform;

        public void Setup(EssenceType essenceType, Vector3 pos)
        {
            SetColor(essenceType);
            rectTransform.anchoredPosition = pos;
            // Destroys the whole object five seconds after setup, so each effect cleans itself up.
            Destroy(gameObject, 5);
        }


        private void SetColor(EssenceType essenceType)
        {
            // White stays as the color for an unknown essence type, after the warning.
            Color color = new Color(1, 1, 1, 1);
            switch (essenceType)
            {
                case EssenceType.Arcana:
                    color = ColorUtilities.EssenceColorsHighlight.Arcana; 
                    break;
                case EssenceType.Chaos:
                    color = ColorUtilities.EssenceColorsHighlight.Chaos;
                    break;
                case EssenceType.Creation:
                    color = ColorUtilities.EssenceColorsHighlight.Creation;
                    break;
                case EssenceType.Destruction:
                    color = ColorUtilities.EssenceColorsHighlight.Destruction;
                    break;
                case EssenceType.Order:
                    color = ColorUtilities.EssenceColorsHighlight.Order;
                    break;
                default:
                    Debug.LogWarning($"EssenceType {essenceType} not available!");
                    break;
            }


            // main is a module struct, but assigning startColor on it updates the particle system
            // itself, as Unity's modules do.
            var main = essenceParticleSystem.main;
            main.startColor = color;
        }

        private void StartPlaying()
        {
            // Stopping first makes Play restart the effect from the beginning instead of
            // continuing it.
            essenceParticleSystem.Stop();
            essenceParticleSystem.Play();
        }
    }
}
