// Stand-in for the game's AI layer: difficulty and processing settings, the decision data the AI records per team and commander, and the debug helpers that display it, all in memory.
using System;
using System.Collections.Generic;
using System.Text;
using Fennelia.UtilityAI;
using Fennelia.ZenjectExtensions;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Common.Ai
{
    public enum AiDifficulty
    {
        Passive,
        Simple,
        SimpleAi,
        Fair,
        FairAi,
        Risky,
        RiskyAi,
        Challenging,
        ChallengingAi,
        Worthy,
        WorthyAi,
        Hard,
        Deadly,
        DeadlyAi,
        Overwhelming,
        OverwhelmingAi
    }

    public enum AiDifficultySettingFeature
    {
        ResourceBonus,
        TroopBonus,
        Aggression
    }

    public interface IAiAdventureDifficultySettings
    {
        AiDifficulty GetDefaultDifficulty();
    }

    public class AiAdventureDifficultySettings : IAiAdventureDifficultySettings
    {
        public AiDifficulty DefaultDifficulty = AiDifficulty.Fair;

        public AiDifficulty GetDefaultDifficulty()
        {
            return DefaultDifficulty;
        }
    }

    public interface IAiDifficultySettings
    {
        string GetLogString();
        string GetLogString(AiDifficultySettingFeature feature);
    }

    // Per-difficulty feature values set by the caller; the log strings list what is stored.
    public class AiDifficultySettings : IAiDifficultySettings
    {
        private readonly Dictionary<(AiDifficulty, AiDifficultySettingFeature), float> _values = new Dictionary<(AiDifficulty, AiDifficultySettingFeature), float>();

        public void SetValue(AiDifficulty difficulty, AiDifficultySettingFeature feature, float value)
        {
            _values[(difficulty, feature)] = value;
        }

        public string GetLogString()
        {
            var builder = new StringBuilder();
            foreach (AiDifficultySettingFeature feature in Enum.GetValues(typeof(AiDifficultySettingFeature)))
            {
                builder.AppendLine(GetLogString(feature));
            }
            return builder.ToString();
        }

        public string GetLogString(AiDifficultySettingFeature feature)
        {
            var builder = new StringBuilder(feature.ToString()).Append(':');
            foreach (var pair in _values)
            {
                if (pair.Key.Item2 == feature)
                {
                    builder.Append(' ').Append(pair.Key.Item1).Append('=').Append(pair.Value);
                }
            }
            return builder.ToString();
        }
    }

    public class AiProcessingSettings
    {
        public int MinNumOptionsPerFrame = 1;
        public int MinNumConsiderationsPerFrame = 1;
        public Type ProviderToBreakOn;
    }

    public interface IAiSettings
    {
        AiProcessingSettings Processing { get; }
    }

    public class AiSettings : IAiSettings
    {
        public AiProcessingSettings Processing { get; } = new AiProcessingSettings();
    }

    // Which debug values are tracked (a set of flags) and the values recorded for them.
    public class DebugTrackValues
    {
        [Flags]
        public enum DebugStats
        {
            None = 0,
            Options = 1,
            Considerations = 2,
            Timings = 4,
            All = Options | Considerations | Timings
        }

        private readonly Dictionary<DebugStats, List<string>> _recorded = new Dictionary<DebugStats, List<string>>();

        public DebugStats Stats { get; private set; }
        public bool Save { get; private set; }

        public void SetStats(DebugStats stats)
        {
            Stats = stats;
        }

        public void SetSaving(bool save)
        {
            Save = save;
        }

        public void EnableStats(DebugStats stat)
        {
            Stats |= stat;
        }

        public void DisableStats(DebugStats stat)
        {
            Stats &= ~stat;
        }

        public void ToggleStats(DebugStats stat)
        {
            Stats ^= stat;
        }

        public bool IsEnabled(DebugStats stat)
        {
            return (Stats & stat) == stat;
        }

        public void Record(DebugStats stat, string value)
        {
            if (!IsEnabled(stat))
            {
                return;
            }
            if (!_recorded.TryGetValue(stat, out var list))
            {
                _recorded[stat] = list = new List<string>();
            }
            list.Add(value);
        }

        public string Help(DebugStats stat)
        {
            var count = _recorded.TryGetValue(stat, out var list) ? list.Count : 0;
            return $"{stat}: {(IsEnabled(stat) ? "tracked" : "not tracked")}, {count} values recorded";
        }
    }
}

namespace SongsOfConquest.Common.Ai.Adventure
{
    public enum SelectReason
    {
        Wander,
        Explore,
        Offend,
        Recruit,
        Defend,
        Retreat,
        Mule,
        Rest
    }

    public class AiRegion
    {
        public int Id;
    }

    // Per-commander decision data of one AI input, created empty on first read.
    public class CommanderDecisionInput<TData> where TData : new()
    {
        private readonly Dictionary<int, TData> _data = new Dictionary<int, TData>();

        public TData Get(ICommanderState commander)
        {
            if (!_data.TryGetValue(commander.Id, out var data))
            {
                _data[commander.Id] = data = new TData();
            }
            return data;
        }
    }

    public class CommanderRegionDecisionInput : CommanderDecisionInput<CommanderRegionDecisionInput.Data>
    {
        public class Data
        {
            public AiRegion SelectedRegion;
            public SelectReason SelectedReason;
        }
    }

    public class StandGuardDecisionInput : CommanderDecisionInput<StandGuardDecisionInput.Data>
    {
        public class Data
        {
            public bool IsGuard;
        }
    }

    public class AdventureDecisionInput
    {
        public CommanderRegionDecisionInput CommanderRegion { get; } = new CommanderRegionDecisionInput();
        public StandGuardDecisionInput StandGuard { get; } = new StandGuardDecisionInput();
    }

    public class SeekAndDestroyData
    {
        public int CommanderId;
        public int TargetId;
    }

    public interface IAiDataRegistry
    {
        List<T> GetForTeam<T>(int teamId);
    }

    // AI data objects per team and type, added by the AI (or a test) and read back by the debug windows.
    public class AiDataRegistry : IAiDataRegistry
    {
        private readonly Dictionary<(int, Type), object> _data = new Dictionary<(int, Type), object>();

        public List<T> GetForTeam<T>(int teamId)
        {
            if (!_data.TryGetValue((teamId, typeof(T)), out var list))
            {
                _data[(teamId, typeof(T))] = list = new List<T>();
            }
            return (List<T>)list;
        }

        public void Add<T>(int teamId, T data)
        {
            GetForTeam<T>(teamId).Add(data);
        }
    }
}

namespace SongsOfConquest.Common.Ai.Adventure.Commands
{
}

namespace SongsOfConquest.Common.Ai.Adventure.Builder
{
    // The adventure AI's provider of building options; the console can set a breakpoint on it.
    public class AiBuildingsProvider
    {
    }
}

namespace SongsOfConquest.Common.AI_Campaign
{
}

namespace SongsOfConquest.Common.AI_SystemCore
{
}

namespace SongsOfConquest.Ai
{
}

namespace SongsOfConquest.Common.Ai.Debug
{
    public enum AiMapVisualisation
    {
        ThreatMap
    }

    public interface IAiThreatMapManager
    {
        float GetThreatValueFor(int teamId, Vector2Int point);
    }

    // Threat values per team and tile as the AI recorded them; unknown tiles have no threat.
    public class AiThreatMapManager : IAiThreatMapManager
    {
        private readonly Dictionary<(int, Vector2Int), float> _values = new Dictionary<(int, Vector2Int), float>();

        public float GetThreatValueFor(int teamId, Vector2Int point)
        {
            return _values.TryGetValue((teamId, point), out var value) ? value : 0f;
        }

        public void SetThreatValue(int teamId, Vector2Int point, float value)
        {
            _values[(teamId, point)] = value;
        }
    }

    public class AiPoolCounter
    {
        public int Active;
        public int Total;

        public int GetActiveCount() => Active;
        public int GetTotalCount() => Total;
    }

    public class AiPoolInfo
    {
        public AiPoolCounter Option = new AiPoolCounter();
        public AiPoolCounter Calculator = new AiPoolCounter();
        public AiPoolCounter Consideration = new AiPoolCounter();
        public AiPoolCounter UtilityCalculation = new AiPoolCounter();
    }

    // Debug data of the adventure AI running on the server; ServerInstance is null until the server AI registers one.
    public class AdventureDebugContainer
    {
        public static AdventureDebugContainer ServerInstance { get; set; }

        public AiPoolInfo Pool { get; } = new AiPoolInfo();
    }

    public static class AiDebugLogger
    {
        public struct LogMessage
        {
            public DateTime Timestamp;
            public string Message;
        }

        private static readonly List<LogMessage> _messages = new List<LogMessage>();

        public static event Action OnLogMessage;

        public static IReadOnlyList<LogMessage> LogMessages => _messages;

        public static void Log(string message)
        {
            var entry = new LogMessage { Timestamp = DateTime.Now, Message = message };
            _messages.Add(entry);
            OnLogMessage?.Invoke();
        }

        public static void ClearLog()
        {
            _messages.Clear();
        }
    }

    public abstract class AbstractAiOptionDebugger
    {
        [Serializable]
        public class Settings
        {
            public bool ShowOnlyBest;
            public int MaxOptions = 10;
        }

        public static bool StartOptionDebuggerEnabled;

        public static bool StartWithOptionDebuggerEnabled()
        {
            return StartOptionDebuggerEnabled;
        }
    }
}

namespace Fennelia.UtilityAI
{
    // One scored option of a utility-AI decision.
    public class AiDecisionData
    {
        public string OptionName;
        public float Score;
        public List<KeyValuePair<string, float>> Considerations = new List<KeyValuePair<string, float>>();
    }
}

namespace SongsOfConquest.Battle.Ai.Debug
{
    public interface IAiDebugger
    {
        IReadOnlyList<AiDecisionData> Decisions { get; }
    }

    public class AiVisualDebuggerSceneSettings : MonoBehaviour
    {
        public Transform VisualDebuggerCanvasParent;
    }

    // One drawn option row: remembers the option it shows and reports clicks on it.
    public class AiDebuggerVisualBattleItem : MonoBehaviour, IAiDebuggerVisualItem
    {
        public AiDecisionData Decision { get; private set; }
        public bool IsBest { get; private set; }
        public int Index { get; private set; }
        public Action<AiDecisionData> OnClicked { get; set; }

        public void DrawOption(AiDecisionData decisionData, bool isBest, int index)
        {
            Decision = decisionData;
            IsBest = isBest;
            Index = index;
        }

        public void Click()
        {
            OnClicked?.Invoke(Decision);
        }

        public void Activate()
        {
            gameObject.SetActive(true);
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
            OnClicked = null;
        }

        public void Dispose()
        {
            Destroy(gameObject);
        }
    }

    // Shows the options of every battle AI debugger as pooled rows, best-scoring first, redrawn each tick.
    public class BattleAiOptionDebugger : ITickable, IDisposable
    {
        private readonly IList<IAiDebugger> _debuggers;
        private readonly IPool<IAiDebuggerVisualItem> _pool;
        private readonly AbstractAiOptionDebugger.Settings _settings;
        private readonly List<IAiDebuggerVisualItem> _items = new List<IAiDebuggerVisualItem>();

        public BattleAiOptionDebugger(IList<IAiDebugger> debuggers, IPool<IAiDebuggerVisualItem> pool, AbstractAiOptionDebugger.Settings settings)
        {
            _debuggers = debuggers;
            _pool = pool;
            _settings = settings;
        }

        public AiDecisionData Selected { get; private set; }

        public void Tick()
        {
            Clear();
            foreach (var debugger in _debuggers)
            {
                var sorted = new List<AiDecisionData>(debugger.Decisions);
                sorted.Sort((a, b) => b.Score.CompareTo(a.Score));
                var count = _settings.ShowOnlyBest ? Math.Min(1, sorted.Count) : Math.Min(_settings.MaxOptions, sorted.Count);
                for (var i = 0; i < count; i++)
                {
                    var item = _pool.Spawn();
                    item.DrawOption(sorted[i], i == 0, i);
                    item.OnClicked = data => Selected = data;
                    _items.Add(item);
                }
            }
        }

        private void Clear()
        {
            foreach (var item in _items)
            {
                _pool.Despawn(item);
            }
            _items.Clear();
        }

        public void Dispose()
        {
            Clear();
        }
    }
}

namespace SongsOfConquest.Common.Ai
{
    // Who controls a team: the spellings the client uses for "nobody/a human" and for "the computer" are aliases.
    public enum AiMode
    {
        None = 0,
        Disabled = None,
        Disable = None,
        Off = None,
        Human = None,
        HumanPlayer = None,
        Player = None,
        Advanced = 1,
        ComputerPlayer = Advanced,
        Bot = Advanced,
        Enabled = Advanced,
        AdaptiveAI = Advanced,
        AdaptiveAI_4 = Advanced,
        AdventureDefaultNeutral = 2,
        Arena = 3,
        ForceActiveConstant = 4,
        Open = 5,
        Pause = 6,
    }
}
