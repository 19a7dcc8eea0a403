/*
 * Renders an adventure-map path with two LineRenderers created at construction. One line is
 * colored for the part a commander can still walk this turn, and the other for the remainder.
 * Optional destination and click-marker objects are instantiated from prefabs. Draw always clears
 * first, splits the path by comparing each node's floored travel cost to the remaining reach,
 * converts grid points to world positions through the cartography converter, and places markers at
 * the line ends. Clear hides everything without destroying it; Dispose destroys every created
 * object and must be the last call.
 */
namespace SongsOfConquest.Client.Path
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Fennelia.Cartography;
    using Fennelia.Pathfinding;
    using Grid.Rendering;
    using Unity.Mathematics;
    using UnityEngine;
    using _6_GameLogicLayer.Battle.Client.PathRenderer;

    /// <summary>
    /// Draws a commander's path on the adventure map as two straight lines through the tile
    /// centres: the part reachable this turn and the rest, each ending in a destination marker
    /// (the far one showing how many more turns it takes).
    /// </summary>
    public class AdventureLinePathRenderer : IPathRenderer, IDisposable
    {
        private readonly Settings _settings;
        private readonly ICartographyConverter _converter;
        /// <summary>
        /// Both lines are created once and reused; Clear empties them by setting positionCount to
        /// zero.
        /// </summary>
        private LineRenderer _reachableLine;
        private LineRenderer _nonReachableLine;
        /// <summary>
        /// The two destination markers are either both null or both set, since they come from the
        /// same prefab check; Dispose checks only the first for that reason.
        /// </summary>
        private PathDestination _reachableDestination;
        private PathDestination _nonReachableDestination;
        private PathClickMarker _clickMarker;

        public AdventureLinePathRenderer(Transform parent, Settings settings, ICartographyConverter converter)
        {
            _settings = settings;
            _converter = converter;

            _reachableLine = GridUtils.CreateLine(parent, _settings.LineSettings, _settings.RenderQueue);
            _nonReachableLine = GridUtils.CreateLine(parent, _settings.LineSettings, _settings.RenderQueue);
            // The chained assignment puts both line objects on the configured layer.
            _reachableLine.gameObject.layer = _nonReachableLine.gameObject.layer = _settings.Layer;
            _reachableLine.colorGradient = _settings.ReachablePathGradient;
            _nonReachableLine.colorGradient = _settings.NonReachablePathGradient;

            if (_settings.DestinationPrefab != null)
            {
                _reachableDestination = UnityEngine.Object.Instantiate(_settings.DestinationPrefab, Vector3.zero, Quaternion.identity, parent);
                _nonReachableDestination = UnityEngine.Object.Instantiate(_settings.DestinationPrefab, Vector3.zero, Quaternion.identity, parent);
            }
            if (_settings.ClickMarkerPrefab != null)
            {
                _clickMarker = UnityEngine.Object.Instantiate(_settings.ClickMarkerPrefab, Vector3.zero, Quaternion.identity, parent);
            }
            // Starts hidden; otherwise the new markers would stay visible at the world origin
            // until the first Draw.
            Clear();
        }

        /// <summary>
        /// Nodes up to the first one costing more than reachLeft are reachable; every maxReach of
        /// cost after that is one more turn.
        /// </summary>
        public void Draw(PathNode[] path, float reachLeft, float maxReach, PathNode reachablePoint, PathNode desiredDestination)
        {
            Clear();
            // A path of zero or one node has no segment to draw, so only the clearing above takes
            // effect.
            if (path == null || path.Length < 2)
            {
                return;
            }

            int reachableCount = 0;
            // Counts the leading run of nodes whose cost fits and stops at the first node over
            // reachLeft, even if later nodes cost less. For example, costs 0, 2, 4, 7 with
            // reachLeft 5 give reachableCount 3.
            while (reachableCount < path.Length && path[reachableCount].flooredTravelCost <= reachLeft)
            {
                reachableCount++;
            }

            List<Vector3> reachable = path.Take(reachableCount).Select(ToWorld).ToList();
            // With only the start node reachable, neither the reachable line nor its marker is
            // shown.
            if (reachable.Count > 1)
            {
                SetLine(_reachableLine, reachable);
                _reachableDestination?.ShowAt(reachable[reachable.Count - 1]);
            }

            if (reachableCount < path.Length)
            {
                // Starts one node back so the second line joins the end of the first; when
                // reachableCount is 0, Max keeps the index at 0. In the example above, it begins
                // at the node of cost 4.
                List<Vector3> rest = path.Skip(Math.Max(0, reachableCount - 1)).Select(ToWorld).ToList();
                SetLine(_nonReachableLine, rest);
                float extraCost = path[path.Length - 1].flooredTravelCost - reachLeft;
                // Turns are the ceiling of the cost beyond this turn divided by a full turn's
                // reach. Last cost 7, reachLeft 5 and maxReach 4 give ceil(2/4) = 1. A maxReach of
                // zero or less yields 1 instead of dividing.
                int turns = maxReach > 0f ? Mathf.CeilToInt(extraCost / maxReach) : 1;
                // At least one turn is shown, even when the ceiling comes out zero or below.
                _nonReachableDestination?.ShowAt(rest[rest.Count - 1], Math.Max(1, turns));
            }
        }

        public void DrawClickMarker(Vector2Int target)
        {
            // The click marker goes to the world position of the target tile, independent of any
            // drawn path.
            _clickMarker?.ShowAt(_converter.PointToWorld(target.ToInt2()).ToVector3());
        }

        public void Clear()
        {
            _reachableLine.positionCount = 0;
            _nonReachableLine.positionCount = 0;
            _reachableDestination?.Hide();
            _nonReachableDestination?.Hide();
            _clickMarker?.Hide();
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(_reachableLine.gameObject);
            UnityEngine.Object.Destroy(_nonReachableLine.gameObject);
            if (_reachableDestination != null)
            {
                UnityEngine.Object.Destroy(_reachableDestination.gameObject);
                UnityEngine.Object.Destroy(_nonReachableDestination.gameObject);
            }
            if (_clickMarker != null)
            {
                UnityEngine.Object.Destroy(_clickMarker.gameObject);
            }
        }

        private Vector3 ToWorld(PathNode node)
        {
            return _converter.PointToWorld(node.point).ToVector3();
        }

        private static void SetLine(LineRenderer line, List<Vector3> positions)
        {
            line.positionCount = positions.Count;
            // The count is set first so the line holds exactly as many points as the list.
            line.SetPositions(positions.ToArray());
        }

        [Serializable]
        public class Settings
        {
            public GridUtils.LineSettings LineSettings = new GridUtils.LineSettings();
            public PathDestination DestinationPrefab;
            public PathClickMarker ClickMarkerPrefab;
            /// <summary>
            /// Single layer index applied to both line objects.
            /// </summary>
            [Fennelia.Cartography.Internal.Utilities.SingleLayer] public int Layer;
            /// <summary>
            /// Render queue given to both lines through GridUtils.CreateLine.
            /// </summary>
            public int RenderQueue = 2600;
            public Gradient ReachablePathGradient = new Gradient();
            public Gradient NonReachablePathGradient = new Gradient();
        }
    }
}
