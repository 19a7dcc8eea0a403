/*
 * Serializable options that GridPrefabRenderer.Set reads to place a prefab: an on/off switch,
 * layer, prefab, uniform scale, upward offset, and all-points or rim-only placement.
 */
using System;
using Fennelia.Cartography.Internal.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.Grid
{
    [Serializable]
    public class GridPrefabSettings
    {
        public bool enabled;
        [SingleLayer]
        public int layer;
        public GameObject prefab;
        public float scale = 1;
        public float offset;
        public GridPrefabType type;
    }
}
