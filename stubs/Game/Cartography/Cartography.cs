// Stand-in for the world-map toolkit's cartography: a flat square grid (one world unit per tile) that converts between map points and world positions.
using System;
using System.Collections.Generic;
using Fennelia.Cartography.Rendering;
using Fennelia.Grid;
using SongsOfConquest.Common;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace Fennelia.Cartography
{
    public enum ElevationRestriction
    {
        None,
        Ground,
        Highest
    }

    public enum BindingLocation
    {
        SCENE,
        PROJECT
    }

    public enum GridType
    {
        None,
        MovementRange,
        AttackRange,
        Path,
        PathNonTraversable,
        LocalTurn,
        OpponentTurn,
        Inspect,
        Hover,
        SpellArea,
        SpellTarget,
        SpellInvalid,
        AbilityTarget,
        AbilityInvalidTarget,
        InfoMode,
        ZoneOfControl,
        HighlightedMovementRange,
        SpellRange,
        SelectedSpellTarget,
        RandomNeighbour,
        BattleQueueHover,
        DeadlyRange,
        MeleeAttackRange,
        InactiveRange
    }

    public enum GridBlend
    {
        Normal,
        Additive,
        Multiply
    }

    public struct GridPoint
    {
        public GridType Type;
        public GridBlend Blend;
        public Color Color;
        public float3 WorldPosition;
        public float3 WorldOrigin;
        public float scale;
        public float secondaryScale;
        public float alphaModifier;
        public float groundOffset;
    }

    public struct GridEntry
    {
        public Material material;
        public GridPoint point;
    }

    public interface ICartographyConverter
    {
        int2 WorldSize { get; }
        Rect AreaOfInterest { get; }
        Translator Translator { get; }
        float3 PointToWorld(int2 point, int elevation = 0);
        float3 PointToWorld(float2 point);
        float3[] PointsToWorldWithRestriction(int2[] points, ElevationRestriction restriction);
        int2 WorldToPoint(float3 worldPosition);
        bool IsWithinMap(int2 point);
        int2[] NeighbouringPoints(int2 point);
        bool Raycast(Ray ray, out float3 worldPosition);
        bool Raycast(Ray ray, out int2 point, out float3 worldPosition);
        void SetRandomSeed(uint seed);
    }

    // Square grid lying on the XZ plane at height 0: point (x, y) has its centre at world (x, 0, y).
    public class CartographyConverter : ICartographyConverter
    {
        private Translator _translator;

        public CartographyConverter(int width, int height)
        {
            _translator = new Translator(new int2(width, height), 1u);
        }

        public int2 WorldSize => _translator.size;
        public Rect AreaOfInterest => new Rect(-0.5f, -0.5f, _translator.size.x, _translator.size.y);
        public Translator Translator => _translator;

        public float3 PointToWorld(int2 point, int elevation = 0)
        {
            return _translator.PointToWorld(point);
        }

        public float3 PointToWorld(float2 point)
        {
            return new float3(point.x, 0f, point.y);
        }

        public float3[] PointsToWorldWithRestriction(int2[] points, ElevationRestriction restriction)
        {
            var result = new float3[points.Length];
            for (var i = 0; i < points.Length; i++)
            {
                result[i] = PointToWorld(points[i]);
            }
            return result;
        }

        public int2 WorldToPoint(float3 worldPosition)
        {
            return _translator.WorldToPoint(worldPosition);
        }

        public bool IsWithinMap(int2 point)
        {
            return _translator.IsWithinMap(point);
        }

        public int2[] NeighbouringPoints(int2 point)
        {
            var result = new List<int2>(8);
            for (var i = 0; i < _translator.diagonalNeighborCount; i++)
            {
                var offset = _translator.GetDiagonalNeighbor(i);
                var neighbour = new int2(point.x + offset.x, point.y + offset.y);
                if (IsWithinMap(neighbour))
                {
                    result.Add(neighbour);
                }
            }
            return result.ToArray();
        }

        // Intersects the ray with the ground plane y = 0; a hit outside the map counts as a miss.
        public bool Raycast(Ray ray, out float3 worldPosition)
        {
            worldPosition = default;
            if (Mathf.Abs(ray.direction.y) < 1e-6f)
            {
                return false;
            }
            var distance = -ray.origin.y / ray.direction.y;
            if (distance < 0f)
            {
                return false;
            }
            Vector3 hit = ray.origin + ray.direction * distance;
            worldPosition = hit;
            return IsWithinMap(WorldToPoint(worldPosition));
        }

        public bool Raycast(Ray ray, out int2 point, out float3 worldPosition)
        {
            var hit = Raycast(ray, out worldPosition);
            point = WorldToPoint(worldPosition);
            return hit;
        }

        public void SetRandomSeed(uint seed)
        {
            _translator.random = new Unity.Mathematics.Random(seed);
        }
    }

    public interface ICartographyGridProvider
    {
        Action OnReload { get; set; }
        Action<int2[]> OnPositionChanged { get; set; }
        GridEntry GetGrid(int2 point);
    }

    public interface ICartographyFacade
    {
        event Action OnRebuilt;
    }

    // Raises OnRebuilt each time the host (or a caller) asks the map to rebuild.
    public class CartographyFacade : ICartographyFacade
    {
        public event Action OnRebuilt;

        public void Rebuild()
        {
            OnRebuilt?.Invoke();
        }
    }

    public class CartographyLayerSettings
    {
        public bool Enabled = true;
    }

    public class CartographySettings
    {
        public CartographyLayerSettings Terrain = new CartographyLayerSettings();
        public CartographyLayerSettings Water = new CartographyLayerSettings();
        public CartographyLayerSettings Roads = new CartographyLayerSettings();
        public CartographyLayerSettings TileBrush = new CartographyLayerSettings();
        public CartographyLayerSettings ChunkBrush = new CartographyLayerSettings();
        public CartographyLayerSettings WorldBrush = new CartographyLayerSettings();
        public CartographyLayerSettings Lightmap = new CartographyLayerSettings();
        public CartographyLayerSettings Decals = new CartographyLayerSettings();
        public CartographyLayerSettings Grid = new CartographyLayerSettings();
    }

    public interface ICartographyManifest
    {
        CartographySettings Settings { get; }
    }

    public class CartographyManifest : ICartographyManifest
    {
        public CartographySettings Settings { get; } = new CartographySettings();
    }

    public interface IFogRenderer
    {
        RenderTexture RenderTexture { get; }
        byte GetFog(int x, int y);
    }

    // Fog per tile: 0 unexplored, 255 fully visible; a tile not set is visible once the local team has explored it (where the scene tells), else unexplored.
    public class FogRenderer : IFogRenderer
    {
        private readonly Dictionary<int2, byte> _fog = new Dictionary<int2, byte>();

        public RenderTexture RenderTexture { get; set; }

        // Whether the local team has explored the tile.
        public Func<int, int, bool> IsExplored { get; set; }

        public byte GetFog(int x, int y)
        {
            return _fog.TryGetValue(new int2(x, y), out var value) ? value : IsExplored != null && IsExplored(x, y) ? (byte)255 : (byte)0;
        }

        public void SetFog(int x, int y, byte value)
        {
            _fog[new int2(x, y)] = value;
        }
    }

    public static class CartographyConstants
    {
        public static CartographyQuality quality = CartographyQuality.High;
    }

    // Screen-space world bending used by some cameras; here it only remembers the last settings.
    public static class CurvedWorld
    {
        public class Settings
        {
            public bool enable;
            public float start;
            public float stop;
            public float curve;
        }

        public static Settings Current { get; private set; } = new Settings();

        public static void Update(Settings settings)
        {
            Current = settings;
        }
    }

    // Places its object on the curved world; the world is flat here, so Refresh keeps the position.
    public class CurvedWorldTranslatorBehavior : MonoBehaviour
    {
        public Vector3 TranslatedPosition { get; private set; }

        public void Refresh()
        {
            TranslatedPosition = transform.position;
        }
    }

    // Binds the cartography services of one context: converter (a square map of mapSize tiles), facade, manifest and fog.
    public static class CartographyContextInstaller
    {
        public static void Install(DiContainer container, BindingLocation location, ContextIdentifier identifier, int mapSize)
        {
            container.Bind<ICartographyConverter>().FromInstance(new CartographyConverter(mapSize, mapSize)).AsSingle();
            container.Bind(typeof(ICartographyFacade), typeof(CartographyFacade)).To<CartographyFacade>().AsSingle();
            container.Bind<ICartographyManifest>().To<CartographyManifest>().AsSingle();
            container.Bind(typeof(IFogRenderer), typeof(FogRenderer)).To<FogRenderer>().AsSingle();
        }
    }
}

namespace Fennelia.Cartography.Rendering
{
    public enum CartographyQuality
    {
        Low,
        Medium,
        High
    }

    // The map renderer; here only its switch that turns all sprite billboarding off.
    public static class CartographyRenderer
    {
        public static bool TurnOffAllBillboarding;
    }
}

namespace Fennelia.Cartography.Internal.Utilities
{
    // Marks an int field as holding a single render layer index.
    [AttributeUsage(AttributeTargets.Field)]
    public class SingleLayerAttribute : PropertyAttribute
    {
    }
}
