/*
 * Turns a map's starting locations into markers for the lobby minimap preview. Each marker holds
 * its location, its position as a fraction of the map size and a team colour. Refresh rebuilds the
 * list and shows the object, and Hide clears the list and hides it.
 */
using System.Collections.Generic;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;

namespace SongsOfConquest.Client.Lobby
{
    // The starting spots drawn over the lobby's minimap preview, one per starting location, in the
    // colour of the team that starts there.
    public class MiniMapPreviewHandler : MonoBehaviour
    {
        [SerializeField] private RectTransform _markerArea;

        /// <summary>
        /// A Color of -1 means the marker has no team colour.
        /// </summary>
        private readonly List<(MiniMapPreviewStartingLocation Location, Vector2 NormalizedPosition, int Color)> _markers =
            new List<(MiniMapPreviewStartingLocation, Vector2, int)>();

        public IReadOnlyList<(MiniMapPreviewStartingLocation Location, Vector2 NormalizedPosition, int Color)> Markers => _markers;

        public void Refresh(List<MiniMapPreviewStartingLocation> startingLocations, Vector2Int mapSize, int[] teamColors, bool hideColors)
        {
            // Cleared and shown before the null check, so a null list leaves a visible preview
            // with no markers.
            _markers.Clear();
            gameObject.SetActive(true);
            if (startingLocations == null)
            {
                return;
            }

            for (int i = 0; i < startingLocations.Count; i++)
            {
                MiniMapPreviewStartingLocation location = startingLocations[i];
                // Each axis is divided by the map size, so X = 32 on a width of 128 gives 0.25; a
                // non-positive size gives 0.
                Vector2 normalized = new Vector2(mapSize.x > 0 ? location.X / (float)mapSize.x : 0f,
                    mapSize.y > 0 ? location.Y / (float)mapSize.y : 0f);
                // -1 when colours are hidden, no colours are given, or the team id is outside the
                // colour array.
                int color = hideColors || teamColors == null || location.TeamId < 0 || location.TeamId >= teamColors.Length ? -1 : teamColors[location.TeamId];
                _markers.Add((location, normalized, color));
            }
        }

        public void Hide()
        {
            _markers.Clear();
            gameObject.SetActive(false);
        }
    }
}
