// Stand-in for the world toolkit's small services: atmosphere state, game config values, selection helpers and poolable items, all kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace Fennelia.AtmosphereNS
{
    public enum DayTime
    {
        Night,
        Dusk,
        Day
    }

    public class Ambience
    {
        public Color skyColor;
        public Color equatorColor;
        public Color groundColor;
        public Color lightMapColor;
        public float3 tintColor = new float3(1f, 1f, 1f);
    }

    // The shared weather state: values run from 0 to 1 (time: 0 night, 1 day); setting one raises its change event.
    public static class Atmosphere
    {
        private static float _time = 1f;
        private static float _wind;
        private static float _rain;
        private static float _thunder;

        public static Action onTimeChanged;
        public static Action onWindChanged;
        public static Action onRainChanged;
        public static Action onThunderChanged;

        public static Ambience ambience { get; } = new Ambience();

        public static float time
        {
            get => _time;
            set
            {
                _time = value;
                onTimeChanged?.Invoke();
            }
        }

        public static float wind
        {
            get => _wind;
            set
            {
                _wind = value;
                onWindChanged?.Invoke();
            }
        }

        public static float rain
        {
            get => _rain;
            set
            {
                _rain = value;
                onRainChanged?.Invoke();
            }
        }

        public static float thunder
        {
            get => _thunder;
            set
            {
                _thunder = value;
                onThunderChanged?.Invoke();
            }
        }

        public static DayTime dayTime => _time < 0.33f ? DayTime.Night : _time < 0.66f ? DayTime.Dusk : DayTime.Day;
    }

    [Serializable]
    public struct AtmosphereCondition
    {
        public float time;
        public float wind;
        public float rain;
        public float thunder;

        public override string ToString()
        {
            return $"time {time}, wind {wind}, rain {rain}, thunder {thunder}";
        }
    }

    public interface IAtmosphereActor
    {
        float3 position { get; }
        float radius { get; }
    }

    [CreateAssetMenu]
    public class AtmosphereSettings : ScriptableObject
    {
        [Serializable]
        public class Group
        {
            public Color ambientColorSky = Color.white;
            public Color ambientColorEquator = Color.white;
            public Color ambientColorGround = Color.white;
            public Color lightMapBackgroundColor = Color.white;
            public float2 sunRotation;
            public Color sunColor = Color.white;
            public float sunIntensity = 1f;
            public float sunShadowStrength = 1f;
        }

        [Serializable]
        public class RainSettings
        {
            public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            public float maxEmissionPerTile;
            public float maxEmissionPerTileForSplashes;
            public float windContribution;
            public Vector2 minMaxLength;
            public Vector2 minMaxSpeed;
            public Color ColorLight1 = Color.white;
            public Color ColorLight2 = Color.white;
            public Color ColorHeavy1 = Color.white;
            public Color ColorHeavy2 = Color.white;
            public float4 NightTint = new float4(1f, 1f, 1f, 1f);
            public AnimationCurve lightmapColorCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            public float3 lightmapColorTint = new float3(1f, 1f, 1f);
        }

        [Serializable]
        public class WindSettings
        {
            public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            public float maxEmissionPerTile;
        }

        [Serializable]
        public class ThunderSettings
        {
            [Serializable]
            public class ThunderEntry
            {
                public AnimationCurve chanceCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
                public float amplitude;
                public float frequency;
                public float duration;
            }

            public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            public ThunderEntry lightThunder = new ThunderEntry();
            public ThunderEntry mediumThunder = new ThunderEntry();
            public ThunderEntry heavyThunder = new ThunderEntry();
            public ThunderEntry lightLightning = new ThunderEntry();
            public ThunderEntry HeavyLightning = new ThunderEntry();
            public float lightningDelay;
            public float thunderDelay;
        }

        public Group night = new Group();
        public Group dusk = new Group();
        public Group day = new Group();
        public AnimationCurve timeBlendCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        public RainSettings rain = new RainSettings();
        public WindSettings wind = new WindSettings();
        public ThunderSettings thunder = new ThunderSettings();
    }
}

namespace Fennelia.GameConfig
{
    // Maps the names of a multiplier enum (e.g. "Low", "Default") to factors read from the config.
    public class ConfigMultiplier
    {
        private readonly IGameConfig _config;
        private readonly string _key;

        public ConfigMultiplier(IGameConfig config, string key)
        {
            _config = config;
            _key = key;
        }

        public float GetValue<TKey>(TKey key)
        {
            return _config.GetValue(_key + "." + key, 1f);
        }
    }

    public interface IGameConfig
    {
        event Action OnChanged;
        T GetValue<T>(string key, T defaultValue);
        T TryGetValue<T>(string key, T defaultValue = default);
        void SetValue(string key, string value);
        void ClearTemporary();
        ConfigMultiplier GetMultiplier(string key);
    }

    // Config values by dotted key; values set at run time are temporary and ClearTemporary drops them again.
    public class GameConfig : IGameConfig
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _temporary = new Dictionary<string, string>();

        public event Action OnChanged;

        public void SetPermanentValue(string key, string value)
        {
            _values[key] = value;
            OnChanged?.Invoke();
        }

        public void SetValue(string key, string value)
        {
            _temporary[key] = value;
            OnChanged?.Invoke();
        }

        public void ClearTemporary()
        {
            if (_temporary.Count == 0)
            {
                return;
            }
            _temporary.Clear();
            OnChanged?.Invoke();
        }

        public T GetValue<T>(string key, T defaultValue)
        {
            if (!_temporary.TryGetValue(key, out var text) && !_values.TryGetValue(key, out text))
            {
                return defaultValue;
            }
            try
            {
                var target = typeof(T).IsEnum ? typeof(string) : typeof(T);
                if (typeof(T).IsEnum)
                {
                    return (T)Enum.Parse(typeof(T), text, true);
                }
                return (T)Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public T TryGetValue<T>(string key, T defaultValue = default)
        {
            return GetValue(key, defaultValue);
        }

        public ConfigMultiplier GetMultiplier(string key)
        {
            return new ConfigMultiplier(this, key);
        }
    }

    // Sets a game config value on every side: the server answers with the value to all.
    public class UpdateGameConfigCommand : Fennelia.Networking.Commands.ICommandContainer
    {
        public class Request : Fennelia.Networking.Commands.IDebuggableCommandRequest
        {
            public string Path;
            public string Value;

            public string GetDebugInfo() => $"{Path}={Value}";
        }

        public class ResponseBuilder : Fennelia.Networking.Commands.AbstractCommandResponseBuilder<Request>
        {
            protected override void Build(Request request, int clientID)
            {
                Add(new Response { Path = request.Path, Value = request.Value }, Fennelia.Networking.Commands.ResponseProcessType.ProcessAndSend);
            }
        }

        public class Response : Fennelia.Networking.Commands.IDebuggableCommandResponse
        {
            public string Path;
            public string Value;

            public string GetDebugInfo() => $"{Path}={Value}";
        }

        public class ResponseExecutor : Fennelia.Networking.Commands.AbstractCommandResponseExecutor<Response>
        {
            [Inject] private IGameConfig _config;

            protected override void Execute(Response response, Fennelia.Networking.Commands.ExecutorInfo info)
            {
                _config.SetValue(response.Path, response.Value);
            }
        }
    }
}

namespace Fennelia.Selection
{
    // Base for behaviours that selection outlines and highlight passes leave alone.
    public class SelectableIgnoreBehavior : MonoBehaviour
    {
    }
}

namespace Fennelia.ZenjectExtensions
{
    public interface IPoolable
    {
        void Activate();
        void Deactivate();
    }

    public interface IPool<TValue> : IMemoryPool<TValue>
    {
    }

    // A memory pool that activates items when spawned and deactivates them when despawned.
    public class Pool<TValue> : MemoryPool<TValue>, IPool<TValue> where TValue : IPoolable
    {
        protected override void OnSpawned(TValue item)
        {
            item.Activate();
        }

        protected override void OnDespawned(TValue item)
        {
            item.Deactivate();
        }
    }
}

namespace Minimap
{
    public interface IMinimapProvider
    {
        Action OnMapChanged { get; set; }
        Texture2D RealtimeBaseTexture { get; }
        Texture2D BaseTexture { get; }
    }
}

namespace Minimap.Fog
{
}

namespace Fog
{
}

namespace Cartography
{
}

namespace Grid
{
}

namespace Grid.Rendering
{
}

namespace GridRendering
{
}

namespace Fennelia.Grid.Geometry
{
}

namespace Fennelia.GridNS
{
}

namespace Fennelia.Economy
{
}

namespace Fennelia.Core
{
}

namespace Fennelia.MapGenerator
{
}

namespace Fennelia.AddressablesManagement
{
}

namespace Fennelia.Debugging.Log
{
}

namespace Fennelia.TilemapRendererNS._2dRenderer
{
}

namespace Fennelia.SongsOfConquest.GameLogicLayer.Runtime
{
}

namespace Fennelia.SongsOfConquest.SetupLayer.Runtime
{
}

namespace CommanderUtils
{
}

namespace CCC.Location.Common
{
}

namespace _4_ServerSharedLayer
{
}

namespace _5_UtilitiesLayer.Common.Attribute
{
}

namespace _5_UtilitiesLayer.Common.Extension
{
}

namespace _6_GameLogicLayer.Battle.Client.PathRenderer
{
    public interface IPathRenderer
    {
        void Draw(Fennelia.Pathfinding.PathNode[] path, float reachLeft, float maxReach, Fennelia.Pathfinding.PathNode reachablePoint, Fennelia.Pathfinding.PathNode desiredDestination);
        void DrawClickMarker(Vector2Int target);
        void Clear();
    }

    // Marker at the end of a drawn path; remembers how many extra turns the destination needs.
    public class PathDestination : MonoBehaviour
    {
        public int TurnCount { get; private set; }

        public void ShowAt(Vector3 position, int turnCount = 0)
        {
            TurnCount = turnCount;
            transform.position = position;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }

    // Marker placed where the player clicked on the battle grid.
    public class PathClickMarker : MonoBehaviour
    {
        public void ShowAt(Vector3 position)
        {
            transform.position = position;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}

namespace _6_GameLogicLayer.Battle.Client.View
{
}

namespace SongsOfConquest.UILayer.Common.Attribute
{
}

namespace SongsOfConquest.UtilitiesLayer
{
}

namespace SongsOfConquest.Envoys.Battle
{
}

namespace SongsOfConquest.TroopAbilities
{
}

namespace SongsOfConquest.Pathfinding
{
}

namespace Fennelia.UtilityAI.Session.Battle
{
}

namespace Fennelia.Selection
{
    // Whether selection outlines are drawn; nothing is drawn here, the switch is only kept.
    public static class OutlineHelper
    {
        public static bool EnableOutlines { get; set; } = true;
    }
}
