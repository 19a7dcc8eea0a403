/*
 * Asset holding the material, movement speed, animation set and sprite frames for each NPC type,
 * with one serialized set per supported type. GetInternalAnimationSet maps a type to its field and
 * caches the result. GetMesh turns the type's sprites into meshes the first time they are
 * requested and reuses them after that. An unsupported type throws NotImplementedException from
 * every getter.
 */
using Unity.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SongsOfConquest.Client.NPC
{
    [CreateAssetMenu(menuName = "Fennelia/NPCDefinition")]
    public class NPCDefinition : ScriptableObject, INPCDefinition
    {
        [Serializable]
        public struct AnimationSet
        {
            public Material material;
            public float2 movementSpeed;
            public NPCAnimationSetDefinition set;
            public Sprite[] sprites;
        }

        [SerializeField]
        private AnimationSet _pig;

        [SerializeField]
        private AnimationSet _rat;

        [SerializeField]
        private AnimationSet _heron;

        [SerializeField]
        private AnimationSet _sheep;
        
        [SerializeField]
        private AnimationSet _scorpion;

        /// <summary>
        /// Unity does not serialize dictionaries, so both caches start empty on each load and fill
        /// on first use.
        /// </summary>
        private Dictionary<NPCTypes, AnimationSet> _typeToSet = new();

        private Dictionary<NPCTypes, Mesh[]> _typeToMeshes = new();

        public Material GetMaterial(NPCTypes type)
            => GetInternalAnimationSet(type).material;

        public float2 GetMovementSpeed(NPCTypes type)
            => GetInternalAnimationSet(type).movementSpeed;

        /// <summary>
        /// All meshes for a type are built on the first call. An index at or past the count falls
        /// back to frame 0; for example, index 5 with four sprites returns mesh 0.
        /// </summary>
        public Mesh GetMesh(NPCTypes type, int index)
        {
            if (!_typeToMeshes.ContainsKey(type))
            {
                _typeToMeshes.Add(
                    type,
                    GetInternalAnimationSet(type)
                    .sprites
                    .Select(SpriteToMesh)
                    .ToArray());
            }

            if (index >= _typeToMeshes[type].Length) index = 0;
            return _typeToMeshes[type][index];
        }

        public NPCAnimationSetDefinition GetAnimationSet(NPCTypes type)
            => GetInternalAnimationSet(type).set;

        /// <summary>
        /// Copies the sprite's own geometry: 2D vertices become Vector3 with z of 0, ushort
        /// triangle indices become int, and every vertex is colored white. A null sprite leaves a
        /// null entry in the mesh array.
        /// </summary>
        private static Mesh SpriteToMesh(Sprite sprite)
        {
            if (sprite == default)
            {
                return default;
            }

            var m = new Mesh();
            m.SetVertices(Array.ConvertAll(sprite.vertices, i => (Vector3)i));
            m.SetUVs(0, sprite.uv.ToList());
            m.SetTriangles(Array.ConvertAll(sprite.triangles, i => (int)i), 0);
            m.SetColors(Enumerable.Repeat(Color.white, sprite.vertices.Length).ToArray());
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        private AnimationSet GetInternalAnimationSet(NPCTypes type)
        {
            if (_typeToSet.ContainsKey(type)) return _typeToSet[type];

            AnimationSet set;
            switch (type)
            {
                case NPCTypes.Pig: set = _pig; break;
                case NPCTypes.Rat: set = _rat; break;
                case NPCTypes.Heron: set = _heron; break;
                case NPCTypes.Sheep: set = _sheep; break;
                case NPCTypes.Scorpion: set = _scorpion; break;
                default: throw new NotImplementedException($"Missing implementation for type {type}");
            }

            _typeToSet.Add(type, set);
            return set;
        }
    }
}
