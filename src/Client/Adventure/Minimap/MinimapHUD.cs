/*
 * Drives the adventure minimap UI. It shows the provider's map texture and the fog render texture,
 * and on every tick draws the main camera's ground footprint as a four-point outline. Clicks,
 * drags and right-clicks on the minimap become camera moves or pings. It also drops hostile pings
 * for visible enemy commanders while they walk, and partner pings received from allied teams.
 * Initialize subscribes to UI, provider and game events and Dispose removes them, so the two must
 * pair. Positions move between minimap fractions from 0 to 1, map points scaled by the converter's
 * WorldSize, and world positions.
 */
using System;
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Sound;
using Fennelia.Utilities;
using Minimap;
using Minimap.Fog;
using SongsOfConquest.Client.Adventure.Commander;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.MinimapPinging;
using SongsOfConquest.Pathfinding;
using SongsOfConquest.Utility.Extensions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Minimap
{
    public class MinimapHUD : IInitializable, ITickable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public UITransform transform;
            public RawImage fog;
            public RawImage world;
            public UILineRenderer camera;

            public global::SongsOfConquest.Client.UI.MiniMapHUDPing HUDPing;
            public global::SongsOfConquest.Client.UI.MiniMapHUDPartnerPing PartnerPing;

            public CanvasGroup CanvasGroup;
        }

        /// <summary>
        /// Uses active-in-hierarchy, which differs from the transform's enabled flag checked by
        /// Tick and UpdateTexture.
        /// </summary>
        public bool IsActive => _settings.transform.gameObject.activeInHierarchy;

        private readonly Settings _settings;
        private readonly IMinimapProvider _provider;
        private readonly ICameraController _cameraController;
        private readonly ICartographyConverter _converter;
        private readonly IClientAdventureFacade _adventureFacade;
        private readonly IFogManager _fogManager;
        private readonly ISoundManager _soundManager;
        private readonly IFogRenderer _fogRenderer;
        private readonly ICommanderViewManager _commanderViewManager;
        private readonly IInputManager _inputManager;
        private readonly IMinimapRetriever _minimapRetriever;
        private readonly IMinimapPingManager _minimapPingManager;

        /// <summary>
        /// Horizontal plane at y = 0, used to intersect the camera's corner rays with the ground.
        /// </summary>
        private Plane _plane;

        /// <summary>
        /// Set by a move event whose path starts or ends in visible terrain, and cleared when a
        /// periodic check finds no moving commander.
        /// </summary>
        private bool _commanderIsWalking;
        /// <summary>
        /// Seconds until the next walk check. It starts at zero, so the first check happens on the
        /// first tick after a move.
        /// </summary>
        private float _walkRefreshCountdown;

        [Inject]
        public MinimapHUD(Settings settings,
            IMinimapProvider provider,
            ICameraController cameraController,
            ICartographyConverter converter,
            [InjectOptional] IClientAdventureFacade adventureFacade,
            [InjectOptional] IFogManager fogManager,
            ISoundManager soundManager,
            [InjectOptional] IFogRenderer fogRenderer,
            [InjectOptional] ICommanderViewManager commanderViewManager,
            IInputManager inputManager,
            [InjectOptional] IMinimapRetriever minimapRetriever,
            [InjectOptional] IMinimapPingManager minimapPingManager)
        {
            _settings = settings;
            _provider = provider;
            _cameraController = cameraController;
            _converter = converter;
            _adventureFacade = adventureFacade;
            _fogManager = fogManager;
            _soundManager = soundManager;
            _fogRenderer = fogRenderer;
            _commanderViewManager = commanderViewManager;
            _inputManager = inputManager;
            _minimapRetriever = minimapRetriever;
            _minimapPingManager = minimapPingManager;
            
            // Both optional dependencies may be null. Dispose clears this registration by passing
            // null.
            _minimapRetriever?.SetMinimapHUDInstance(this);

            _plane = new Plane(Vector3.up, Vector3.zero);
        }

        public void Initialize()
        {
            _settings.transform.OnDraggedInside += HandleDraggedInside;
            _settings.transform.OnClickedInside += HandleClickedInside;
            _settings.transform.OnRightClickedInside += HandleRightClickedInside;

            _provider.OnMapChanged += UpdateTexture;

            if (_adventureFacade != null)
            {
                _adventureFacade.Commands.OnCommanderMoved += HandleCommanderMoved;
            }

            if (_minimapPingManager != null)
            {
                _minimapPingManager.OnPingReceived += HandlePartnershipPing;
            }

            // Kept so GenerateScreenshot can restore the position after its temporary offset.
            _originalPosition = _settings.transform.Position;

            // Sets the textures now rather than waiting for the first map change.
            UpdateTexture();
        }

        private Vector3 _originalPosition;

        private bool _wasEnabled = true;

        public void Tick()
        {
            // UpdateTexture does nothing while disabled and may have missed map changes, so it
            // reruns whenever the enabled flag flips.
            if (_settings.transform.enabled != _wasEnabled)
            {
                UpdateTexture();
            }

            _wasEnabled = _settings.transform.enabled;

            if (!_wasEnabled)
            {
                return;
            }

            UpdateCamera();

            if (_commanderIsWalking)
            {
                _walkRefreshCountdown -= Time.deltaTime;

                if (_walkRefreshCountdown <= 0f)
                {
                    // Limits checks to one every 0.3 seconds, which gives one hostile ping per
                    // check while a commander keeps moving.
                    _walkRefreshCountdown = 0.3f;

                    int commanderId = _commanderViewManager.MovingCommanderId;
                    // MovingCommanderId returns −1 when nothing is moving, which stops the pings
                    // until the next move event.
                    _commanderIsWalking = !(commanderId == -1);

                    if (_commanderIsWalking)
                    {
                        PingWalkingCommander(commanderId);
                    }
                }
            }
        }

        public void Dispose()
        {
            _settings.transform.OnDraggedInside -= HandleDraggedInside;
            _settings.transform.OnClickedInside -= HandleClickedInside;
            _settings.transform.OnRightClickedInside -= HandleRightClickedInside;

            _provider.OnMapChanged -= UpdateTexture;

            if (_adventureFacade != null)
            {
                _adventureFacade.Commands.OnCommanderMoved -= HandleCommanderMoved;
            }

            if (_minimapPingManager != null)
            {
                _minimapPingManager.OnPingReceived -= HandlePartnershipPing;
            }

            _minimapRetriever?.SetMinimapHUDInstance(null);
        }

        private void HandleCommanderMoved(OnCommanderMovedPayload payload)
        {
            // Counts the move if either end of the path is visible. The pinging itself happens in
            // Tick.
            if (_fogManager.IsVisible(payload.path.First().point.ToVector2Int()) || _fogManager.IsVisible(payload.path.Last().point.ToVector2Int()))
            {
                _commanderIsWalking = true;
            }
        }

        private void HandlePartnershipPing(MinimapPingUpdate update)
        {
            // Only pings from teams partnered with the locally controlled team are shown, tinted
            // with the sender's team colour.
            if (_adventureFacade.Teams.IsInPartnership(_adventureFacade.Teams.LocalTeamInControlId, (int)update.team))
            {
                _soundManager.PostEvent("Adventure_Minimap_PartnerPing");

                var ping = UnityEngine.Object.Instantiate(_settings.PartnerPing, _settings.transform.MonoTransform);
                ping.SetColor(_adventureFacade.Teams.Get((int)update.team).Color);
                ping.transform.localPosition = GetPosition(new Unity.Mathematics.int2((int)update.x, (int)update.y));
            }
        }

        private void PingWalkingCommander(int commanderId)
        {
            if (_adventureFacade != null)
            {
                var state = _adventureFacade.Commanders.Get(commanderId);
                var lookup = _commanderViewManager.GetViewLookup(commanderId);

                // Pings only for commanders outside the local partnership whose current tile is
                // visible.
                if (!_adventureFacade.Teams.IsInPartnership(_adventureFacade.Teams.LocalTeamInControlId, state.TeamId)
                    && _fogManager.IsVisible(lookup.TilePosition))
                {
                    _soundManager.PostEvent("Adventure_Minimap_HostilePing");

                    var ping = UnityEngine.Object.Instantiate(_settings.HUDPing, _settings.transform.MonoTransform);
                    ping.transform.localPosition = GetPosition(lookup.TilePosition.ToInt2());
                }
            }
        }

        /// <summary>
        /// Turns a map point into a minimap local position and adds half a tile, so markers sit on
        /// cell centres. For example, with WorldSize 100×100 and Size 200×200, point (10, 20) gives
        /// 20 + 1 and 40 + 1, i.e. (21, 41, 0).
        /// </summary>
        private Vector3 GetPosition(Unity.Mathematics.int2 point)
        {
            float percentX = point.x / (float)_converter.WorldSize.x;
            float percentY = point.y / (float)_converter.WorldSize.y;

            var padding = new Unity.Mathematics.float2(_settings.transform.Size.x / _converter.WorldSize.x, _settings.transform.Size.y / _converter.WorldSize.y);
            padding *= 0.5f;

            return new Vector3(_settings.transform.Size.x * percentX + padding.x, _settings.transform.Size.y * percentY + padding.y, 0f);
        }

        private void UpdateTexture()
        {
            if (!_settings.transform.enabled)
            {
                return;
            }

            // A realtime texture takes precedence; a provider returning null, as
            // AdventureMinimapProvider does, falls back to the static base image.
            if (_provider.RealtimeBaseTexture != null)
            {
                _settings.world.texture = _provider.RealtimeBaseTexture;
            }
            else
            {
                _settings.world.texture = _provider.BaseTexture;
            }

            // Hides the fog layer when no fog renderer was injected.
            _settings.fog.enabled = _fogRenderer != null;

            _settings.fog.texture = _fogRenderer?.RenderTexture;
        }

        private void HandleDraggedInside(Vector2 localPercent)
        {
            if (!_settings.CanvasGroup.interactable)
            {
                return;
            }

            // Drags are ignored while the secondary screen input is active.
            if (_inputManager.Screen.Secondary.IsActive)
            {
                return;
            }

            var position = LocalToWorld(localPercent);

            // Eases the camera toward the dragged point instead of jumping. At 60 fps, a factor of
            // 16 × deltaTime closes about 27% of the gap each frame.
            _cameraController.Position = Vector3.Lerp(_cameraController.Position, position, Time.deltaTime * 16f);
            
            // Redraws the outline now, so it follows the drag within the same frame.
            UpdateCamera();
        }

        private void HandleClickedInside(Vector2 localPercent)
        {
            if (!_settings.CanvasGroup.interactable)
            {
                return;
            }
            
            _cameraController.MoveToPosition(LocalToWorld(localPercent), false, Vector3.zero, false);
        }

        private void HandleRightClickedInside(Vector2 localPercent)
        {
            if (!_settings.CanvasGroup.interactable)
            {
                return;
            }    
            
            // Right-clicks become map points sent as pings; nothing is sent without a ping
            // manager.
            var worldPosition = LocalToWorld(localPercent);
            var point = _converter.WorldToPoint(worldPosition);
            _minimapPingManager?.Ping(point.x, point.y);
        }
        
        private Vector3 LocalToWorld(Vector2 localPercent)
        {
            // The percent of the minimap is that of the map, as the markers are placed.
            var point = new Unity.Mathematics.float2(
                _converter.WorldSize.x * localPercent.x,
                _converter.WorldSize.y * localPercent.y);

            var position = _converter.PointToWorld(point);
            // Keeps the camera's height, so minimap input moves the camera only horizontally.
            position.y = _cameraController.Position.y;

            return position;
        }

        private void UpdateCamera()
        {
            // Corners go in viewport order bottom-left, top-left, top-right, bottom-right, forming
            // a closed quad on the minimap.
            _settings.camera.Points = new Vector2[]
            {
                GetCameraViewPoint(new Vector2(0f, 0f)),
                GetCameraViewPoint(new Vector2(0f, 1f)),
                GetCameraViewPoint(new Vector2(1f, 1f)),
                GetCameraViewPoint(new Vector2(1f, 0f)),
            };
        }

        private Vector2 GetCameraViewPoint(Vector2 viewportPoint)
        {
            var ray = _cameraController.Camera.ViewportPointToRay(viewportPoint);

            // If the ray misses the ground plane, for example when it points above the horizon,
            // the raw viewport corner is returned instead.
            if (_plane.Raycast(ray, out var distance))
            {
                var result = ray.origin + (ray.direction * distance);

                return GetRelativePositionInsideMap(result);
            }

            return viewportPoint;
        }

        /// <summary>
        /// Normalises against the converter's AreaOfInterest, with world z mapping to minimap y.
        /// For example, with the area starting at x 0 and 100 wide, world x 25 gives 0.25.
        /// </summary>
        private Vector2 GetRelativePositionInsideMap(Vector3 worldPosition)
        {
            var x = worldPosition.x - _converter.AreaOfInterest.x;
            var y = worldPosition.z - _converter.AreaOfInterest.y;

            return new Vector2(x / _converter.AreaOfInterest.width, y / _converter.AreaOfInterest.height);
        }

        /// <summary>
        /// Offsets the minimap by 16 units and hides the camera outline while a temporary worker
        /// object captures the world image's screen region. The returned Async completes with the
        /// texture once that capture finishes. The completion callback then destroys the worker,
        /// restores the original position and shows the outline again.
        /// </summary>
        public Async<Texture2D> GenerateScreenshot()
        {
            var async = new Async<Texture2D>();

            // Resets to the stored position before adding the offset, so the offset is measured
            // from the original spot.
            _settings.transform.Position = _originalPosition;
            _settings.transform.Position += new Vector3(16f, 16f, 16f);

            _settings.camera.enabled = false;
            GameObject workerObject = new GameObject("TMP Minimap Screenshot");
            var worker = workerObject.AddComponent<MinimapScreenshotBehavior>();
            worker.GenerateScreenshot(_settings.world.rectTransform).Wait(x =>
            {
                async.Complete(x);
                UnityEngine.Object.Destroy(workerObject);

                _settings.transform.Position = _originalPosition;
                _settings.camera.enabled = true;

                return;
            });

            return async;
        }

        private class MinimapScreenshotBehavior : MonoBehaviour
        {
            private Async<Texture2D> _async;

            /// <summary>
            /// Pixels trimmed from each edge of the captured region.
            /// </summary>
            private const int padding = 4;

            public Async<Texture2D> GenerateScreenshot(RectTransform rectTransform)
            {
                _async = new Async<Texture2D>();

                StartCoroutine(MyCoroutine(rectTransform));

                return _async;
            }

            private System.Collections.IEnumerator MyCoroutine(RectTransform rectTransform)
            {
                // ReadPixels copies from the frame being rendered, so the capture waits until the
                // end of the frame, when the UI has been drawn.
                yield return new WaitForEndOfFrame();
                Rect screenRect = GetScreenRect(rectTransform);

                // For example, a screen rect at (100, 50) that is 200×200 is read from (104, 54)
                // as 192×192.
                int x = (int)screenRect.x + padding;
                int width = (int)screenRect.width - (padding * 2);
                int y = (int)screenRect.y + padding;
                int height = (int)screenRect.height - (padding * 2);

                Texture2D screenshot = new Texture2D(width, height, TextureFormat.ARGB32, false);
                screenshot.ReadPixels(new Rect(x, y, width, height), 0, 0);
                screenshot.Apply();

                _async.Complete(screenshot);
            }

            /// <summary>
            /// A null camera makes WorldToScreenPoint take the corner's x and y as screen
            /// coordinates, which suits a screen-space overlay canvas. The bounding box of the four
            /// corners is returned.
            /// </summary>
            private static Rect GetScreenRect(RectTransform rectTransform)
            {
                Vector3[] corners = new Vector3[4];
                rectTransform.GetWorldCorners(corners);

                float minX = float.PositiveInfinity;
                float maxX = float.NegativeInfinity;
                float minY = float.PositiveInfinity;
                float maxY = float.NegativeInfinity;

                for (int i = 0; i < 4; i++)
                {
                    var screenPoint = RectTransformUtility.WorldToScreenPoint(null, corners[i]);
                    minX = Mathf.Min(minX, screenPoint.x);
                    maxX = Mathf.Max(maxX, screenPoint.x);
                    minY = Mathf.Min(minY, screenPoint.y);
                    maxY = Mathf.Max(maxY, screenPoint.y);
                }

                return Rect.MinMaxRect(minX, minY, maxX, maxY);
            }
        }
    }
}
