/*
 * Draws a movement path across battle cells as two smoothed lines: the part the unit can still
 * travel this turn, and the remainder beyond it. Each line ends at its own destination marker, and
 * there is a separate click marker. Draw splits the nodes by travel cost, converts cell points to
 * world positions, and passes each part to ShowLinePath. ShowLinePath trims the ends around the
 * markers with Shave, resamples a Catmull-Rom spline and writes the samples into a line renderer.
 * Clear hides everything, including for paths too short to draw.
 */
namespace SongsOfConquest.Client.Path
{
    using Gamestate.Facade;
    using Grid;
    using Grid.Rendering;
    using GridRendering;
    using Fennelia.Cartography;
    using Fennelia.Pathfinding;
    using Fennelia.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Unity.Mathematics;
    using _6_GameLogicLayer.Battle.Client.PathRenderer;
    using SongsOfConquest.Client.Settings;
    using UnityEngine;
    using UnityEngine.Serialization;

    public class BattleLinePathRenderer : IPathRenderer, IDisposable
    {
        private static readonly int PropertyAnimationSpeed = Shader.PropertyToID("_AnimationSpeed");

        private LineRenderer _line;
        private LineRenderer _nonReachableLine;
        private PathDestination _reachableDestination;
        private PathDestination _nonReachableDestination;
        private Settings _settings;
        private ICartographyConverter _converter;
        private readonly IClientSettings _clientSettings;

        private GradientAlphaKey[] _alphaKeys = new GradientAlphaKey[1];
        private CatmullRomSpline3D _spline;
        private CatmullRomSpline3D _nonReachableSpline;

        /// <summary>
        /// Shared by both lines; ShowLinePath reads each renderer's current block before changing
        /// the speed, so other per-renderer values are kept.
        /// </summary>
        private MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
        private PathClickMarker _clickMarker;

        /// <summary>
        /// Creates two child objects under parent, each raised 0.1 and placed on the configured
        /// layer, with a line renderer in each. It also creates two destination marker instances
        /// and one click marker, all at the world origin until they are shown.
        /// </summary>
        public BattleLinePathRenderer(
            Transform parent,
            Settings settings,
            ICartographyConverter converter,
            IClientSettings clientSettings)
        {
            _alphaKeys[0].alpha = 1f;
            _alphaKeys[0].time = 0f;

            _settings = settings;
            _converter = converter;
            _clientSettings = clientSettings;

            var go = new GameObject("Path");
            go.transform.SetParent(parent);
            go.transform.localPosition = new Vector3(0, 0.1f, 0);
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            go.layer = _settings.Layer;

            const float pathLineYOffset = 0.1f;

            var reachLine = new GameObject("PathOutsideReach");
            reachLine.transform.SetParent(parent);
            reachLine.transform.localPosition = new Vector3(0, pathLineYOffset, 0);
            reachLine.transform.localRotation = Quaternion.identity;
            reachLine.transform.localScale = Vector3.one;
            reachLine.layer = _settings.Layer;

            _line = GridUtils.CreateLine(go.transform, _settings.LineSettings, _settings.RenderQueue);
            _nonReachableLine = GridUtils.CreateLine(reachLine.transform, _settings.LineSettings, _settings.RenderQueue);

            _reachableDestination = UnityEngine.Object.Instantiate(_settings.DestinationPrefab, Vector3.zero, Quaternion.identity, parent);
            _nonReachableDestination = UnityEngine.Object.Instantiate(_settings.DestinationPrefab, Vector3.zero, Quaternion.identity, parent);

            _clickMarker = UnityEngine.Object.Instantiate(_settings.ClickMarkerPrefab, Vector3.zero, Quaternion.identity, parent);
        }

        public void Draw(
            PathNode[] path,
            float reachLeft,
            float maxReach,
            PathNode reachablePoint,
            PathNode desiredDestination)
        {
            // A line needs at least two nodes; shorter paths clear every element, including the
            // click marker.
            if (path.Length < 2)
            {
                Clear();
                return;
            }

            var i = 0;
            List<PathNode> reachablePath = new List<PathNode>();

            // Takes nodes from the start until the first whose floored cost exceeds reachLeft. i
            // keeps that index, so the turn counting below starts at the first unreachable node.
            // Example: costs 0, 2, 3, 5 with reachLeft 3 keep three nodes and leave i at 3.
            for (i = 0; i < path.Length; i++)
            {
                var node = path[i];
                if (node.flooredTravelCost > reachLeft)
                {
                    break;
                }

                reachablePath.Add(node);
            }

            int2 reachablePos = reachablePath.Last().point;

            float3 reachableDestWorldPos = _converter.PointToWorld(reachablePos);
            // Start of the remainder line, so that both lines meet at the caller's reachable
            // point.
            int reachablePointIndex = Array.IndexOf(path, reachablePoint);
            var reachablePathPos = reachablePath.Select(x => _converter.PointToWorld(x.point).ToVector3()).ToList();

            if (reachablePathPos.Count > 1)
            {
                _reachableDestination.ShowAt(reachableDestWorldPos);
                ShowLinePath(reachablePathPos, true, ref _spline, _line, _settings.ReachableAnimationSpeed);
            }
            else
            {
                _line.positionCount = 0;
                _reachableDestination.Hide();
            }

            // A remainder is drawn whenever the last node's point differs from the reachable
            // point; math.all requires both coordinates to match.
            if (!math.all(path[path.Length - 1].point == reachablePoint.point))
            {
                var nonReachablePath = path
                    .Skip(reachablePointIndex)
                    .Select(x => _converter.PointToWorld(x.point).ToVector3()).ToList();

                var nonReachableDestWorldPos = nonReachablePath.Last();
                int nonReachableStartIndex = 0;

                // Counts how many further maxReach-sized budgets the remaining cost spans. A node
                // is passed while its cost beyond reachLeft fits in the current budget; otherwise
                // the budget index grows. Example: reachLeft 3, maxReach 5, costs 4, 7, 9, 12:
                // excess 1 and 4 fit, 6 does not so the index becomes 1, then 1 and 4 fit, and the
                // marker receives 2.
                while (i < path.Length)
                {
                    var node = path[i];
                    if (node.flooredTravelCost - reachLeft - nonReachableStartIndex * maxReach <= maxReach)
                    {
                        i++;
                    }
                    else
                    {
                        nonReachableStartIndex++;
                    }
                }

                _nonReachableDestination.ShowAt(nonReachableDestWorldPos, nonReachableStartIndex + 1);
                ShowLinePath(nonReachablePath, false, ref _nonReachableSpline, _nonReachableLine, _settings.NonReachableAnimationSpeed);
            }
            else
            {
                _nonReachableLine.positionCount = 0;
                _nonReachableDestination.Hide();
            }
        }

        private void ShowLinePath(
            List<Vector3> positions,
            bool isReachable,
            ref CatmullRomSpline3D spline,
            LineRenderer lineRenderer,
            float animationSpeed)
        {
            if (positions.Count < 2)
            {
                return;
            }

            // The sample count is fixed before trimming. The loop below covers t from 0 to 1
            // inclusive, so 4 positions at resolution 8 give 33 points.
            var numPathPoints = positions.Count * _settings.SplineResolution;

            if (positions.Count > 1)
            {
                // Pulls the first position toward the second so the line starts outside the marker
                // there. The remainder line uses the reachable-target radius because it begins at
                // that destination.
                Shave(positions, 1, 0, isReachable ? _settings.SelectMarkerRadius : _settings.ReachableTargetRadius);
            }

            int reachableEndIndex = positions.Count - 2;
            int nonReachableEndIndex = positions.Count - 1;

            // Pulls the last position back toward the one before it by the radius of the marker at
            // that end.
            if (positions.Count > 1)
            {
                Shave(
                    positions,
                    reachableEndIndex,
                    nonReachableEndIndex,
                    isReachable ? _settings.ReachableTargetRadius : _settings.NonReachableTargetRadius);
            }

            spline = new CatmullRomSpline3D(positions.Select(x => new float3(x.x, x.y, x.z)), numPathPoints);
            // The caller's list is reused to hold the samples, so it no longer holds the input
            // positions afterwards.
            positions.Clear();

            for (float i = 0; i <= numPathPoints; i++)
            {
                var t = i / numPathPoints;
                positions.Add(spline.Evaluate(t));
            }

            lineRenderer.positionCount = positions.Count;
            lineRenderer.SetPositions(positions.ToArray());
            lineRenderer.colorGradient = isReachable
                ? _settings.ReachablePathGradient
                : _settings.NonReachablePathGradient;

            lineRenderer.GetPropertyBlock(_propBlock);
            _propBlock.SetFloat(PropertyAnimationSpeed, animationSpeed);
            lineRenderer.SetPropertyBlock(_propBlock);
        }

        /// <summary>
        /// Moves positions[toIndex] along the line from positions[fromIndex] so it ends up radius
        /// closer. Example: from (1,0,0), to (0,0,0), radius 0.6 gives (0.6,0,0).
        /// </summary>
        private static void Shave(List<Vector3> positions, int fromIndex, int toIndex, float radius)
        {
            Vector3 spointFix = positions[fromIndex];
            Vector3 sdirFix = positions[toIndex] - spointFix;
            Vector3 snormFix = sdirFix.normalized;
            float sdistFix = sdirFix.magnitude;
            snormFix *= sdistFix - radius;
            positions[toIndex] = spointFix + snormFix;
        }

        public void DrawClickMarker(Vector2Int target)
        {
            // With the debug option to disable battle UI and hover elements on, no click marker is
            // shown.
            if (_clientSettings.Debug.DisableBattleUIAndHoverElements)
            {
                return;
            }

            float3 worldPos = _converter.PointToWorld(target.ToInt2());
            
            _clickMarker.ShowAt(worldPos);
        }

        /// <summary>
        /// Empties both lines by setting their position counts to zero rather than destroying them,
        /// so Draw can refill them.
        /// </summary>
        public void Clear()
        {
            _line.positionCount = 0;
            _nonReachableLine.positionCount = 0;
            _nonReachableDestination.Hide();
            _reachableDestination.Hide();

            _clickMarker.Hide();
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(_line.gameObject);
            _line = null;

            UnityEngine.Object.Destroy(_nonReachableDestination);
            _nonReachableDestination = null;

            UnityEngine.Object.Destroy(_reachableDestination);
            _reachableDestination = null;

            UnityEngine.Object.Destroy(_clickMarker);
            _clickMarker = null;
        }

        [Serializable]
        public class Settings
        {
            public GridUtils.LineSettings LineSettings;

            /// <summary>
            /// Lets assets saved under the older field name still load the destination prefab.
            /// </summary>
            [FormerlySerializedAs("destinationPrefab")]
            public PathDestination DestinationPrefab;
            public PathClickMarker ClickMarkerPrefab;

            [Fennelia.Cartography.Internal.Utilities.SingleLayer] public int Layer;

            public int SplineResolution = 8;
            public int RenderQueue = 2600;

            public Gradient ReachablePathGradient = new Gradient();
            public Gradient NonReachablePathGradient = new Gradient();

            public float ReachableAnimationSpeed;
            public float NonReachableAnimationSpeed;

            /// <summary>
            /// Distances that Shave trims off line ends, so lines stop at the edge of markers.
            /// </summary>
            public float ReachableTargetRadius = 0.6f;
            public float SelectMarkerRadius = 0.6f;
            public float NonReachableTargetRadius = 0.35f;
        }
    }
}
