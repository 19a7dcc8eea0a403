/*
 * Serializable grid display settings. GridSettings holds one FullSettings block per named grid
 * state. Each block bundles sprite, range, terrain, prefab and tint settings. GridSpriteSettings
 * describes how sprite markers are drawn: sprite, material, layer, colour, scale, height offset
 * and draw type.
 */
using Fennelia.Cartography.Internal.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Client.Grid
{
	[System.Serializable]
	public class GridSettings
	{
		[System.Serializable]
		public class FullSettings
		{
			public GridSpriteSettings sprite;
			public GridRangeSettings range;
			public GridTerrainSettings terrain;
			public GridPrefabSettings prefab;
			public GridTintSettings tint;
		}

		public FullSettings attackRange;
		public FullSettings movementRange;
		public FullSettings highlightedMovementRange;
		public FullSettings path;
		public FullSettings pathNonTraversable;
		/// <summary>
		/// Unity loads data saved under the old field name "currentTurn" into this field, so
		/// existing assets keep their values.
		/// </summary>
		[FormerlySerializedAs("currentTurn")]
		public FullSettings localTurn;
		public FullSettings opponentTurn;
		public FullSettings inspect;
		public FullSettings hover;
		public FullSettings spellArea;
		public FullSettings spellTarget;
		public FullSettings spellRange;
		public FullSettings spellInvalid;
		public FullSettings selectedSpellTarget;
		public FullSettings abilityTarget;
		public FullSettings abilityInvalidTarget;
		public FullSettings infoMode;
		public FullSettings zoneOfControl;
		public FullSettings randomNeighbour;
		public FullSettings battleQueueHover;
		public FullSettings deadlyRange;
		public FullSettings meleeAttackRange;
		public FullSettings inactiveRange;
	}

	[System.Serializable]
	public class GridSpriteSettings
	{
		public bool enabled;
		[SingleLayerAttribute]
		public int layer;
		public Sprite sprite;
		public Material material;
		/// <summary>
		/// This colour is used when a caller passes none, and always when allowColorOverride is
		/// false.
		/// </summary>
		public Color color = Color.white;
		/// <summary>
		/// Applied as a uniform local scale on each placed sprite.
		/// </summary>
		public float scale = 1;
		/// <summary>
		/// Added along world up after the sprite is positioned on its cell.
		/// </summary>
		public float offset;
		/// <summary>
		/// Filled draws every in-map point; any other type draws only points that have a neighbour
		/// outside the point set.
		/// </summary>
		public GridSpriteType type;
		public bool allowColorOverride = true;
	}
}
