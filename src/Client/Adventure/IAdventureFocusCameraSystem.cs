/*
 * Declares camera focus controls: a story focus with distance type, blend, panning offset and
 * speed; a left-side target focus; a dialogue focus and target; and a stop.
 */
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public interface IAdventureFocusCameraSystem
    {
        /// <summary>
        /// CameraFocusPointType selects the distance, and instantBlend and the panning values are
        /// passed alongside it.
        /// </summary>
        void StartStoryFocus(Transform transform, CameraFocusPointType cameraDistance, 
            bool instantBlend, Vector2 panningOffset, float panningSpeed);
        void StartTargetLeftFocus(Transform target, bool useFarLeft = false);
        void StartDialogueInteractFocus(Transform target);
        void SetDialogueTarget(Transform target);
        void StopFocus();
    }
}
