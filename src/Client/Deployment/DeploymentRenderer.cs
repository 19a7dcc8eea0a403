/*
 * Paints a battle deployment map into a Texture2D. SetMap must come first: it stores the map,
 * forgets earlier spawn points, allocates the texture and paints every tile. Until then, FillTile
 * draws nothing. AddSpawnpoint records a point and tints its tile. AddTroop paints an inset square
 * on a recorded point, found by id. Only the pixel colours are set here.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using UnityEngine;

namespace SongsOfConquest.Client.Deployment
{
    // Draws a battle's deployment into a texture: the ground by elevation, then the spawn points
    // and the troops in their teams' colours, one square of pixels per tile.
    public class DeploymentRenderer
    {
        [Serializable]
        public class Settings
        {
            public int PixelsPerTile = 8;
            public Color GroundColor = new Color(0.35f, 0.3f, 0.2f, 1f);
            public Color HighGroundColor = new Color(0.65f, 0.6f, 0.45f, 1f);
            public Color DecorationColor = new Color(0.2f, 0.35f, 0.15f, 1f);
            public Color SpawnpointColor = new Color(1f, 1f, 1f, 0.5f);
        }

        private class Spawnpoint
        {
            public int Id;
            public BattleSide Side;
            public Vector2Int Position;
            public TroopSpawnPointType Type;
        }

        private readonly Settings _settings;
        private readonly DeploymentTeam[] _teams;
        private readonly List<Spawnpoint> _spawnpoints = new List<Spawnpoint>();
        private MapFormat _map;

        public DeploymentRenderer(Settings settings, DeploymentTeam attacker, DeploymentTeam defender)
        {
            _settings = settings ?? new Settings();
            // Index 0 is the attacker and index 1 the defender; SideColor depends on this order.
            _teams = new[] { attacker, defender };
        }

        public Texture2D texture { get; private set; }

        public void SetMap(MapFormat map)
        {
            _map = map;
            _spawnpoints.Clear();
            // At least one pixel per tile, even when PixelsPerTile is zero or negative; FillTile
            // uses the same rule.
            int size = Mathf.Max(1, _settings.PixelsPerTile);
            texture = new Texture2D(map.Width * size, map.Height * size);
            // Starting at 1 avoids dividing by zero on a flat map. Example: elevation 2 with a
            // maximum of 4 gives a colour halfway between ground and high ground.
            int maxElevation = 1;
            foreach (byte elevation in map.Contents.ElevationsArray)
            {
                maxElevation = Mathf.Max(maxElevation, elevation);
            }

            for (int y = 0; y < map.Height; y++)
            {
                for (int x = 0; x < map.Width; x++)
                {
                    // The elevation and decoration arrays are indexed row by row, with width as
                    // the stride.
                    int index = y * map.Width + x;
                    Color color = Color.Lerp(_settings.GroundColor, _settings.HighGroundColor, map.Contents.ElevationsArray[index] / (float)maxElevation);
                    if (map.Contents.DecorationsArray[index] != 0)
                    {
                        // Any nonzero decoration blends the tile halfway toward the decoration
                        // colour.
                        color = Color.Lerp(color, _settings.DecorationColor, 0.5f);
                    }

                    // A margin of 0 fills the whole tile square.
                    FillTile(new Vector2Int(x, y), color, 0);
                }
            }
        }

        public void AddSpawnpoint(int id, BattleSide side, Vector2Int position, TroopSpawnPointType type)
        {
            _spawnpoints.Add(new Spawnpoint { Id = id, Side = side, Position = position, Type = type });
            // The tile is tinted halfway between the spawnpoint colour and the side's team colour.
            FillTile(position, Color.Lerp(_settings.SpawnpointColor, SideColor(side), 0.5f), 0);
        }

        // Draws a troop on the spawn point with the given id.
        public void AddTroop(int teamId, BattleSide side, int spawnpointId, Color color, ITroopLookup troopLookup, TroopReference troop,
            int formationIndex, string name, bool showName, bool flipped)
        {
            // An unknown spawnpoint id draws nothing; only the point's position is used.
            Spawnpoint spawnpoint = _spawnpoints.Find(point => point.Id == spawnpointId);
            if (spawnpoint != null)
            {
                // Example: with 8 pixels per tile the margin is 2, so pixels 2 to 5 of the tile
                // form a 4 by 4 square.
                FillTile(spawnpoint.Position, color, Mathf.Max(1, _settings.PixelsPerTile / 4));
            }
        }

        private Color SideColor(BattleSide side)
        {
            // CommanderOne and Attacker use the first team, and every other side uses the second.
            DeploymentTeam team = side == BattleSide.CommanderOne || side == BattleSide.Attacker ? _teams[0] : _teams[1];
            // A missing team falls back to white.
            return team?.Color ?? Color.white;
        }

        private void FillTile(Vector2Int tile, Color color, int margin)
        {
            // Before SetMap, calls change nothing here, though AddSpawnpoint still records its
            // point.
            if (texture == null || _map == null)
            {
                return;
            }

            int size = Mathf.Max(1, _settings.PixelsPerTile);
            // Tile x and y map directly onto texture pixel x and y.
            for (int py = margin; py < size - margin; py++)
            {
                for (int px = margin; px < size - margin; px++)
                {
                    texture.SetPixel(tile.x * size + px, tile.y * size + py, color);
                }
            }
        }
    }
}
