/*
 * Fades a gamepad crosshair in while gamepad input is active and the debug option does not disable
 * it, and fades it out otherwise. Its tint follows what the gamepad adventure controller is
 * hovering.
 */
using DG.Tweening;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public class GamepadCrosshair : MonoBehaviour, ITickable
    {
        [SerializeField]
        private Color _normalColor = Color.white;

        [SerializeField]
        private Color _hoveredEntityColor = Color.yellow;

        [SerializeField]
        private Color _cantReachDestinationColor = Color.red;

        [Inject]
        private IInputManager _inputManager;

        [Inject]
        private IClientSettings _clientSettings;

        [InjectOptional]
        private GamepadHumanAdventureControllerModule _adventureControllerModule;

        [SerializeField]
        private AnimationCurve _appearAlpha;

        [SerializeField]
        private float _appearTime;

        [SerializeField]
        private UIImage _image;

        /// <summary>
        /// Progress from 0 to 1 along the appear curve; it resets on enable, so the crosshair fades
        /// in again.
        /// </summary>
        private float _currentVisiblity;

        private void OnEnable()
        {
            _currentVisiblity = 0f;
        }

        public void Tick()
        {
            // Without the optional controller module nothing updates, and the image keeps its last
            // color.
            if (!gameObject.activeInHierarchy || _adventureControllerModule == null)
            {
                return;
            }

            var targetVisibility = _inputManager.CurrentInputMode == InputMode.Gamepad &&
                                   !_clientSettings.Debug.DisableGamepadCrosshair ?
                                       1f : 0f;

            // Steps by 1/_appearTime per second; e.g. an _appearTime of 0.5 at 60 fps moves about
            // 0.033 per frame. A zero or negative time snaps straight to the target.
            var delta = _appearTime > 0f ? 1f / _appearTime * Time.deltaTime : 1f;
            _currentVisiblity = Mathf.MoveTowards(_currentVisiblity, targetVisibility, delta);
            var alpha = _appearAlpha.Evaluate(_currentVisiblity);

            var hoverState = _adventureControllerModule.HoverState;

            // A hovered entity or commander in any fog mode except Unrevealed wins, then an
            // unreachable destination, else the normal color.
            var color = (hoverState.MapEntity != null || hoverState.Commander != null) && hoverState.FogMode != MapCellFogMode.Unrevealed ? _hoveredEntityColor :
                        !hoverState.DestinationReachable ? _cantReachDestinationColor : _normalColor;

            color.a = alpha;
            _image.SpriteColor = color;
        }
    }
}
