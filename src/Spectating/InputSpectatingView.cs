/*
 * Shows other players' map cursors while spectating. The installer builds a pool of entries from a
 * template and binds it only for InputSpectatingViewBehavior, which listens to InputSpectating
 * updates and spawns one labelled, team-coloured entry the first time each team reports. Each
 * entry queues the positions it is given and moves along a Catmull-Rom spline through them. It
 * eases its drawn point toward the spline, fades out two seconds after its last update, and in
 * LateUpdate puts itself at that point's screen position using the main camera.
 */
using System;
using System.Collections.Generic;
using Fennelia.Cartography;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Gamestate;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Spectating
{
    public class InputSpectatingView : MonoInstaller<InputSpectatingView>
    {
        [SerializeField] private InputSpectatingViewEntry _entryPrefab;
        public override void InstallBindings()
        {
            var pool = new SimpleGameObjectPool<InputSpectatingViewEntry>(_entryPrefab, transform, Container);
            pool.OnSpawned += entry =>
            {
                entry.gameObject.SetActive(true);
            };
            pool.OnDespawned += entry =>
            {
                entry.gameObject.SetActive(false);
            };
            // Keeps the template inactive; spawned entries are turned on by OnSpawned.
            _entryPrefab.gameObject.SetActive(false);
            // Makes the pool available only to InputSpectatingViewBehavior.
            Container.BindInstance(pool).AsSingle().WhenInjectedInto<InputSpectatingViewBehavior>();
            // NonLazy creates the behavior when the container starts, even though no other class
            // asks for it.
            Container.BindInterfacesTo<InputSpectatingViewBehavior>().AsSingle().NonLazy();
            Container.BindInterfacesAndSelfTo<InputSpectating>().AsSingle();
        }
    }
    public class InputSpectatingViewBehavior : IInitializable, IDisposable
    {
        private readonly InputSpectating _manager;
        private readonly ICommonAdventureFacade _adventureFacade;
        private readonly IPlatformNameManager _platformNameManager;
        
        private readonly SimpleGameObjectPool<InputSpectatingViewEntry> _pool;
        
        private readonly Dictionary<int, InputSpectatingViewEntry> _teamEntries = new();

        public InputSpectatingViewBehavior(SimpleGameObjectPool<InputSpectatingViewEntry> pool, [InjectOptional] InputSpectating manager,
            ICommonAdventureFacade adventureFacade, IPlatformNameManager platformNameManager)
        {
            // InputSpectating is optional. Without it, all fields stay null and Initialize and
            // Dispose return early, so the view does nothing.
            if (manager == null) return;
            _pool = pool;
            _manager = manager;
            _adventureFacade = adventureFacade;
            _platformNameManager = platformNameManager;
        }
        
        public void Initialize()
        {
            if (_manager == null) return;
            _manager.OnUpdate += HandleUpdate;
        }

        public void Dispose()
        {
            if (_manager == null) return;
            _manager.OnUpdate -= HandleUpdate;
        }

        private void HandleUpdate(InputSpectatingUpdate update)
        {
            // A team's entry is spawned on its first update and kept for later updates; it is not
            // despawned here.
            if (!_teamEntries.ContainsKey(update.team))
            {
                var entry = _pool.Spawn();
                var team = _adventureFacade.Teams.Get(update.team);
                entry.Setup(_platformNameManager.GetName(team), team.Color);
                
                _teamEntries.Add(update.team, entry);
            }
            _teamEntries[update.team].SetPosition(new float2(update.x, update.y));
        }
    }
    public class InputSpectatingViewEntry : MonoBehaviour
    {
        #region Injections
        [Inject] private ICartographyConverter _converter;
        #endregion

        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private UITextMesh _textMesh;
        [SerializeField] private TeamColorController _teamColorController;
        
        public void Setup(string text, int teamColor)
        {
            _textMesh.text = text;
            _teamColorController.Color = teamColor;
        }

        /// <summary>
        /// Queue of map points for the spline, oldest first; at least four are needed before the
        /// curve moves.
        /// </summary>
        private readonly List<float2> _reportedPositions = new();
        
        private const float _speed = 3.5f;
        private const float _easeSpeed = 6.5f;
        private const float _fadeOutDelay = 2f;
        
        private float _timeSinceLastUpdate = 0f;
        private float2 _wantedPoint;
        private float2 _finalPoint;
        /// <summary>
        /// The whole-number part is the index of the current spline segment and the fraction is the
        /// position within it.
        /// </summary>
        private float interpolationParameter;
        
        public void SetPosition(float2 position)
        {
            _timeSinceLastUpdate = 0f;
            // Compares against the newest kept point, so a cursor holding still or jittering
            // slightly adds no new points to the queue.
            if (_reportedPositions.Count > 0 && Unity.Mathematics.math.distance(_reportedPositions[_reportedPositions.Count - 1], position) < 0.1f)
            {
                return;
            }
            _reportedPositions.Add(position);
        }

        private void Update()
        {
            // Once the curve has passed the first segment, the oldest point is dropped and the
            // parameter is shifted back by one so it stays relative to the new first point.
            // Example: 5 points and 1.3 become 4 points and 0.3.
            while (_reportedPositions.Count >= 4 && interpolationParameter > 1)
            {
                _reportedPositions.RemoveAt(0);
                interpolationParameter -= 1;
            }

            // With fewer than four points, _wantedPoint keeps its last value.
            if (_reportedPositions.Count >= 4)
            {
                interpolationParameter += Time.deltaTime * _speed;
                
                // Example: with 5 points and a parameter of 1.15, the segment is min(1, 1) = 1 and
                // t is 0.15. The clamp keeps points[segmentIndex + 2] inside the list.
                int segmentIndex = Mathf.Min((int)interpolationParameter, _reportedPositions.Count - 4);
                var t = interpolationParameter - segmentIndex;
                var interpolatedPoint = InterpolateClamped(_reportedPositions, segmentIndex, t);
                _wantedPoint = interpolatedPoint;
            }

            // Exponential easing toward the spline point smooths jumps. _finalPoint starts at
            // (0,0), so a new entry first slides in from there.
            _finalPoint = math.lerp(_finalPoint, _wantedPoint, Time.deltaTime * _easeSpeed);
            
            _timeSinceLastUpdate += Time.deltaTime;
            // The entry fades in at rate 5 while updates are recent and fades out at rate 2 after
            // two quiet seconds. Values below 0.01 are set to exactly 0.
            var show = _timeSinceLastUpdate < _fadeOutDelay;
            _canvasGroup.alpha = Mathf.Lerp(_canvasGroup.alpha, show ? 1 : 0, Time.deltaTime * (show ? 5 : 2));
            if (_canvasGroup.alpha < 0.01f) _canvasGroup.alpha = 0;
        }

        private void LateUpdate()
        {
            // Without a main camera the entry keeps its last screen position.
            if (Camera.main == null) return;
            var point3 = (Vector3)_converter.PointToWorld(_finalPoint);
            var screenPosition = Camera.main.WorldToScreenPoint(point3);
            transform.position = screenPosition;
        }
        
        /// <summary>
        /// Uniform Catmull-Rom spline: the curve goes from p1 at t = 0 to p2 at t = 1, and p0 and
        /// p3 set the tangents.
        /// </summary>
        private static Vector2 Interpolate(float2 p0, float2 p1, float2 p2, float2 p3, float t)
        {
            var a = -0.5f * p0 + 1.5f * p1 - 1.5f * p2 + 0.5f * p3;
            var b = p0 - 2.5f * p1 + 2.0f * p2 - 0.5f * p3;
            var c = -0.5f * p0 + 0.5f * p2;
            var d = p1;

            return (Vector2)(a * (t * t * t) + b * (t * t) + c * t + d);
        }
        
        private static Vector2 InterpolateClamped(IReadOnlyList<float2> points, int segmentIndex, float t)
        {
            // At the first segment there is no earlier point, so the first point stands in for p0;
            // likewise the last point stands in for p3 when the list runs out.
            var p0 = segmentIndex == 0 ? points[0] : points[segmentIndex - 1];
            var p1 = points[segmentIndex];
            var p2 = points[segmentIndex + 1];
            var p3 = segmentIndex + 2 < points.Count ? points[segmentIndex + 2] : points[points.Count - 1];

            return Interpolate(p0, p1, p2, p3, t);
        }
    }
}
