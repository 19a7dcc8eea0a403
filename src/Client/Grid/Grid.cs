/*
 * Fans a single highlight request out to five renderers. A GridType selects one FullSettings
 * bundle from GridSettings, and UseFullSettings hands the same origin and point array to the
 * range, sprite, terrain, prefab and tint renderers, each with its own part of that bundle.
 * Callers may pass a Color that replaces the configured color in the renderers that accept one.
 * Clear wipes every renderer except the range renderer, which only ClearRange resets, and then
 * refreshes terrain.
 */
using System;
using Fennelia.Cartography;
using Unity.Mathematics;
using UnityEngine;
using static SongsOfConquest.Client.Grid.GridSettings;

namespace SongsOfConquest.Client.Grid
{
    /// <summary>
    /// Stores only settings and renderer references; all drawn state lives in the renderers, so the
    /// visible result of any call depends on what they already hold.
    /// </summary>
    public class Grid : IGrid
    {
        /// <summary>
        /// Asset-configured bundles, one FullSettings field per GridType, read by both Set switches
        /// below.
        /// </summary>
        private readonly GridSettings _settings;
        /// <summary>
        /// Draws range outlines and also answers IsPointInArea; Clear leaves it alone, so outlines
        /// persist until ClearRange.
        /// </summary>
        private readonly IGridRangeRenderer _rangeRenderer;
        private readonly IGridSpriteRenderer _spriteRenderer;
        private readonly IGridTerrainRenderer _terrainRenderer;
        private readonly IGridPrefabRenderer _prefabRenderer;
        private readonly IGridTintRenderer _tintRenderer;

        public Grid(
            GridSettings settings,
            IGridRangeRenderer rangeRenderer,
            IGridSpriteRenderer spriteRenderer,
            IGridTerrainRenderer terrainRenderer,
            IGridPrefabRenderer prefabRenderer,
            IGridTintRenderer tintRenderer)
        {
            _settings = settings;
            _rangeRenderer = rangeRenderer;
            _spriteRenderer = spriteRenderer;
            _terrainRenderer = terrainRenderer;
            _prefabRenderer = prefabRenderer;
            _tintRenderer = tintRenderer;
        }

        /// <summary>
        /// Resets sprite, terrain, prefab and tint output, then calls Refresh so the terrain
        /// renderer reflects the emptied state; range outlines are deliberately not part of this
        /// reset.
        /// </summary>
        public void Clear()
        {
            _spriteRenderer.Clear();
            _terrainRenderer.Clear();
            _prefabRenderer.Clear();
            _tintRenderer.Clear();
            Refresh();
        }

        /// <summary>
        /// The only way to remove range outlines, since Clear skips the range renderer.
        /// </summary>
        public void ClearRange()
        {
            _rangeRenderer.Clear();
        }

        /// <summary>
        /// Only the terrain renderer has a refresh step here; Set never calls it, so Clear is the
        /// only caller inside this class.
        /// </summary>
        public void Refresh()
        {
            _terrainRenderer.Refresh();
        }

        /// <summary>
        /// Single-cell form: the point is both the origin and the whole area, wrapped in a
        /// one-element array.
        /// </summary>
        public void Set(int2 point, GridType type)
        {
            Set(point, new[] { point }, type);
        }

        /// <summary>
        /// Same single-cell wrapping, plus a color that replaces the configured one where each
        /// renderer's settings allow it.
        /// </summary>
        public void Set(int2 point, GridType type, Color color)
        {
            Set(point, new[] { point }, type, color);
        }

        /// <summary>
        /// Maps the GridType to its bundle in GridSettings and draws points around origin with it;
        /// every case differs only in which settings field it reads.
        /// </summary>
        public void Set(int2 origin, int2[] points, GridType type)
        {
            switch (type)
            {
                case GridType.MovementRange:
                {
                    UseFullSettings(origin, points, _settings.movementRange);
                    break;
                }
                case GridType.AttackRange:
                {
                    UseFullSettings(origin, points, _settings.attackRange);
                    break;
                }
                case GridType.Path:
                {
                    UseFullSettings(origin, points, _settings.path);
                    break;
                }
                case GridType.PathNonTraversable:
                {
                    UseFullSettings(origin, points, _settings.pathNonTraversable);
                    break;
                }
                case GridType.LocalTurn:
                {
                    UseFullSettings(origin, points, _settings.localTurn);
                    break;
                }
                case GridType.OpponentTurn:
                {
                    UseFullSettings(origin, points, _settings.opponentTurn);
                    break;
                }
                case GridType.Inspect:
                {
                    UseFullSettings(origin, points, _settings.inspect);
                    break;
                }
                case GridType.Hover:
                {
                    UseFullSettings(origin, points, _settings.hover);
                    break;
                }
                case GridType.SpellArea:
                {
                    UseFullSettings(origin, points, _settings.spellArea);
                    break;
                }
                case GridType.SpellTarget:
                {
                    UseFullSettings(origin, points, _settings.spellTarget);
                    break;
                }
                case GridType.SpellInvalid:
                {
                    UseFullSettings(origin, points, _settings.spellInvalid);
                    break;
                }
                case GridType.AbilityTarget:
                {
                    UseFullSettings(origin, points, _settings.abilityTarget);
                    break;
                }
                case GridType.AbilityInvalidTarget:
                {
                    UseFullSettings(origin, points, _settings.abilityInvalidTarget);
                    break;
                }
                case GridType.InfoMode:
                {
                    UseFullSettings(origin, points, _settings.infoMode);
                    break;
                }
                case GridType.ZoneOfControl:
                {
                    UseFullSettings(origin, points, _settings.zoneOfControl);
                    break;
                }
                case GridType.HighlightedMovementRange:
                {
                    UseFullSettings(origin, points, _settings.highlightedMovementRange);
                    break;
                }
                case GridType.SpellRange:
                {
                    UseFullSettings(origin, points, _settings.spellRange);
                    break;
                }
                case GridType.SelectedSpellTarget:
                {
                    UseFullSettings(origin, points, _settings.selectedSpellTarget);
                    break;
                }
                case GridType.RandomNeighbour:
                {
                    UseFullSettings(origin, points, _settings.randomNeighbour);
                    break;
                }
                case GridType.BattleQueueHover:
                {
                    UseFullSettings(origin, points, _settings.battleQueueHover);
                    break;
                }
                case GridType.DeadlyRange:
                {
                    UseFullSettings(origin, points, _settings.deadlyRange);
                    break;
                }
                case GridType.MeleeAttackRange:
                {
                    UseFullSettings(origin, points, _settings.meleeAttackRange);
                    break;
                }
                case GridType.InactiveRange:
                {
                    UseFullSettings(origin, points, _settings.inactiveRange);
                    break;
                }
                default:
                    // Any GridType without a case here throws, so a new enum value fails at this
                    // point until it is given a case and a GridSettings field.
                    throw new NotImplementedException($"{type} has not yet been implemented!");
            }
        }

        /// <summary>
        /// Like the overload above, but routes through the override form of UseFullSettings so the
        /// given color can replace configured colors.
        /// </summary>
        public void Set(int2 origin, int2[] points, GridType type, Color color)
        {
            switch (type)
            {
                case GridType.MovementRange:
                {
                    UseFullSettings(origin, points, _settings.movementRange, color);
                    break;
                }
                case GridType.AttackRange:
                {
                    UseFullSettings(origin, points, _settings.attackRange, color);
                    break;
                }
                case GridType.Path:
                {
                    UseFullSettings(origin, points, _settings.path, color);
                    break;
                }
                case GridType.PathNonTraversable:
                {
                    UseFullSettings(origin, points, _settings.pathNonTraversable, color);
                    break;
                }
                case GridType.LocalTurn:
                {
                    UseFullSettings(origin, points, _settings.localTurn, color);
                    break;
                }
                case GridType.Inspect:
                {
                    UseFullSettings(origin, points, _settings.inspect, color);
                    break;
                }
                case GridType.Hover:
                {
                    UseFullSettings(origin, points, _settings.hover, color);
                    break;
                }
                case GridType.SpellArea:
                {
                    UseFullSettings(origin, points, _settings.spellArea, color);
                    break;
                }
                case GridType.SpellTarget:
                {
                    UseFullSettings(origin, points, _settings.spellTarget, color);
                    break;
                }
                case GridType.SpellInvalid:
                {
                    UseFullSettings(origin, points, _settings.spellInvalid, color);
                    break;
                }
                case GridType.AbilityTarget:
                {
                    UseFullSettings(origin, points, _settings.abilityTarget, color);
                    break;
                }
                case GridType.AbilityInvalidTarget:
                {
                    UseFullSettings(origin, points, _settings.abilityInvalidTarget, color);
                    break;
                }
                case GridType.InfoMode:
                {
                    UseFullSettings(origin, points, _settings.infoMode, color);
                    break;
                }
                case GridType.ZoneOfControl:
                {
                    UseFullSettings(origin, points, _settings.zoneOfControl, color);
                    break;
                }
                case GridType.HighlightedMovementRange:
                {
                    UseFullSettings(origin, points, _settings.highlightedMovementRange, color);
                    break;
                }
                case GridType.SpellRange:
                {
                    UseFullSettings(origin, points, _settings.spellRange, color);
                    break;
                }
                case GridType.SelectedSpellTarget:
                {
                    UseFullSettings(origin, points, _settings.selectedSpellTarget, color);
                    break;
                }
                case GridType.RandomNeighbour:
                {
                    UseFullSettings(origin, points, _settings.randomNeighbour);
                    break;
                }
                case GridType.BattleQueueHover:
                {
                    UseFullSettings(origin, points, _settings.battleQueueHover);
                    break;
                }
                case GridType.DeadlyRange:
                {
                    UseFullSettings(origin, points, _settings.deadlyRange);
                    break;
                }
                case GridType.MeleeAttackRange:
                {
                    UseFullSettings(origin, points, _settings.meleeAttackRange);
                    break;
                }
                default:
                    // Types without a case in this switch throw rather than drawing anything.
                    throw new NotImplementedException($"{type} has not yet been implemented!");
            }
        }

        /// <summary>
        /// Geometry query answered by the range renderer's RangedArea, which is built only from the
        /// converter and does not depend on what is currently drawn.
        /// </summary>
        public bool IsPointInArea(int2[] area, int2 point)
        {
            return _rangeRenderer.IsPointInArea(area, point);
        }

        /// <summary>
        /// Passes the same origin and point array to all five renderers in turn, each with its own
        /// slice of the bundle; every renderer decides by itself whether its slice is enabled, as
        /// the range and prefab renderers do by returning early.
        /// </summary>
        private void UseFullSettings(int2 origin, int2[] points, FullSettings fullSettings)
        {
            _rangeRenderer.Set(origin, points, fullSettings.range);
            _spriteRenderer.Set(origin, points, fullSettings.sprite);
            _terrainRenderer.Set(origin, points, fullSettings.terrain);
            _prefabRenderer.Set(origin, points, fullSettings.prefab);
            _tintRenderer.Set(origin, points, fullSettings.tint);
        }

        /// <summary>
        /// Override path: every renderer except the prefab one receives the color, because
        /// GridPrefabSettings has no color field to replace.
        /// </summary>
        private void UseFullSettings(int2 origin, int2[] points, FullSettings fullSettings, Color overrideColor)
        {
            _rangeRenderer.Set(origin, points, fullSettings.range, overrideColor);
            _spriteRenderer.Set(origin, points, fullSettings.sprite, overrideColor);
            _terrainRenderer.Set(origin, points, fullSettings.terrain, overrideColor);
            _prefabRenderer.Set(origin, points, fullSettings.prefab);
            _tintRenderer.Set(origin, points, fullSettings.tint, overrideColor);
        }
    }
}
