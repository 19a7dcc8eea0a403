/*
 * Moves the adventure map camera in two ways: stick input pans it at a speed scaled by frame time,
 * and a travel moves it to a selected commander's or map entity's tile. Initialize hooks the
 * centre-selection signal and two adventure-level input callbacks; Dispose removes the signal
 * handler and unregisters this controller from the input manager, so the two calls must be paired.
 * All travel goes through MoveToPosition, which keeps the camera's current height and moves only x
 * and z. MoveToIncludePosition travels only when the point falls inside the padded edge band of
 * the viewport.
 */
using DG.Tweening;
using Fennelia.Cartography;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Common.GameActions;
using Unity.Mathematics;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    // The adventure map camera; the HUD's centre-selection signal and the gamepad's Button East move it to the selected
    // commander or map entity, and the camera's move action (the gamepad's left stick) pans it over the map.
    public class AdventureCameraController : AbstractCameraController, ICameraController, System.IDisposable
    {
        // A fixed panning speed for recordings; zero means the normal panning.
        public static float2 FIXED_PANNING;

        /// <summary>
        /// Seconds an eased travel takes.
        /// </summary>
        private const float TravelDuration = 0.5f;
        // World units a second at a full push.
        private const float PanSpeed = 30f;

        /// <summary>
        /// The running travel tween. It is killed before any new move so two tweens never write
        /// Position at once.
        /// </summary>
        private Tween _travel;
        private readonly IHUDActionSignals _actionSignals;
        private readonly ISelectionHandler _selectionHandler;
        private readonly ICartographyConverter _converter;
        private readonly IInputManager _inputManager;

        public AdventureCameraController(Settings settings, IHUDActionSignals actionSignals, ISelectionHandler selectionHandler, ICartographyConverter converter, IInputManager inputManager) : base(settings)
        {
            _actionSignals = actionSignals;
            _selectionHandler = selectionHandler;
            _converter = converter;
            _inputManager = inputManager;
        }

        public override void Initialize()
        {
            base.Initialize();
            _actionSignals.OnCenterSelection += CenterSelection;
            _inputManager.AddInputCallback(InputLevel.Adventure, new StickCallback(InputActions.Camera.MoveCamera, Pan));
            _inputManager.AddInputCallback(InputLevel.Adventure, InputActions.Gamepad.AdventureEastButton, CenterSelection);
        }

        public void Dispose()
        {
            _actionSignals.OnCenterSelection -= CenterSelection;
            _inputManager.Unregister(this);
        }

        private void Pan(Vector2 push)
        {
            // The stick's x and y map to world x and z, and height is untouched; a full push right
            // (1, 0) at 60 frames a second moves 30 / 60 = 0.5 units a frame.
            Position += new Vector3(push.x, 0f, push.y) * PanSpeed * Time.deltaTime;
        }

        private void CenterSelection()
        {
            // A selected commander wins over a selected map entity; with neither selected the
            // point is null and nothing moves.
            Vector2Int? point = _selectionHandler.SelectedCommander?.Position ?? _selectionHandler.SelectedMapEntity?.Position;
            if (point.HasValue)
            {
                // The tile point is converted to world space before travelling.
                MoveToPosition(_converter.PointToWorld(point.Value.ToInt2()).ToVector3());
            }
        }

        public Camera Camera => Camera.main;

        public void SnapToPosition(Vector3 position)
        {
            MoveToPosition(position, instant: true);
        }

        public float GetDistanceFromGround()
        {
            return Position.y;
        }

        public void MoveToPosition(Vector3 position, bool isMovingFromRight = false, Vector3 offset = default, bool instant = false)
        {
            _travel?.Kill();
            // Height comes from the camera, not the target: for a position of (10, 0, 5), a camera
            // at y 20 and no offset, the target is (10, 20, 5).
            Vector3 target = new Vector3(position.x + offset.x, Position.y + offset.y, position.z + offset.z);
            if (instant)
            {
                Position = target;
                return;
            }

            // The tween reads and writes Position through the lambdas, eases out over
            // TravelDuration, and is stored so the next move can kill it.
            _travel = DOTween.To(() => Position, x => Position = x, target, TravelDuration).SetEase(Ease.OutQuad);
        }

        public void MoveToIncludePosition(Vector3 position, float leftPadding, float rightPadding, float topPadding, float bottomPadding)
        {
            Camera camera = Camera;
            // Without a main camera visibility can't be tested, so the camera always travels.
            if (camera == null)
            {
                MoveToPosition(position);
                return;
            }

            // Viewport coordinates run from 0 to 1, starting at the bottom-left.
            Vector3 viewport = camera.ScreenToViewportPoint(camera.WorldToScreenPoint(position));
            // With all paddings at 0.1, a point at viewport x 0.95 is past 0.9 and triggers a
            // travel; a point inside the band leaves the camera still.
            if (viewport.x < leftPadding || viewport.x > 1f - rightPadding || viewport.y < bottomPadding || viewport.y > 1f - topPadding)
            {
                MoveToPosition(position);
            }
        }
    }
}
