/*
 * Stores client options in Unity PlayerPrefs through a shared base class. The base caches each
 * value by name, loads it lazily on first read, and saves and notifies only when a write changes
 * the value. ClientSettings holds the top-level options and owns three nested groups (debug,
 * cheats, gamepad), each with its own key prefix under Settings/. All three groups route their
 * change callbacks into the single OnSettingsChanged event. Each property wraps Get and Set and
 * passes its default as the fallback, so the default's type also decides how the value is stored.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.Settings
{
    // Keeps named values in memory and writes each change through to the engine's player
    // preferences under a key prefix, so the values are read back from there next time.
    public abstract class PersistedSettings
    {
        /// <summary>
        /// Prepended to every name to form the PlayerPrefs key, for example Settings/Debug/ plus
        /// CriticalHits.
        /// </summary>
        private readonly string _prefix;
        /// <summary>
        /// Invoked after each effective change; may be null.
        /// </summary>
        private readonly Action _changed;
        /// <summary>
        /// Cache of values already read or written, keyed by name without the prefix; values are
        /// boxed so one dictionary holds every type.
        /// </summary>
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        protected PersistedSettings(string prefix, Action changed)
        {
            _prefix = prefix;
            _changed = changed;
        }

        /// <summary>
        /// On a cache miss, the stored value, or the fallback when no key exists, is cached. Later
        /// reads never touch PlayerPrefs, and a different fallback passed later is ignored. The
        /// cast throws if T differs from the type first cached under the name.
        /// </summary>
        protected T Get<T>(string name, T fallback)
        {
            if (!_values.TryGetValue(name, out object value))
            {
                value = Load(_prefix + name, fallback);
                _values[name] = value;
            }

            return (T)value;
        }

        protected void Set<T>(string name, T value)
        {
            // For a name not yet cached, the persisted value is loaded so that writing the value
            // already stored becomes a no-op; the new value serves as the fallback only to choose
            // the load type.
            if (!_values.TryGetValue(name, out object current) && PlayerPrefs.HasKey(_prefix + name))
            {
                current = Load(_prefix + name, value);
            }

            // Equals compares the boxed values, so enums and numbers compare by value. current is
            // null when nothing is cached or stored, so the first write always saves.
            if (current != null && Equals(current, value))
            {
                return;
            }

            // Cache, then PlayerPrefs, then the notification, so change handlers that read the
            // setting already see the new value.
            _values[name] = value;
            Save(_prefix + name, value);
            OnValueChanged();
        }

        /// <summary>
        /// ClientSettings overrides this to raise its own event, since it passes no callback to the
        /// base.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            _changed?.Invoke();
        }

        /// <summary>
        /// The fallback's runtime type chooses how the key is read. Bools are stored as ints, where
        /// any non-zero reads as true; enums are stored as their integer value; everything else is
        /// read as a string. The bool and int cases come before Enum, so they take precedence.
        /// </summary>
        private static object Load<T>(string key, T fallback)
        {
            if (!PlayerPrefs.HasKey(key))
            {
                return fallback;
            }

            switch (fallback)
            {
                case bool _:
                    return PlayerPrefs.GetInt(key) != 0;
                case int number:
                    return PlayerPrefs.GetInt(key, number);
                case float number:
                    return PlayerPrefs.GetFloat(key, number);
                case Enum _:
                    // Enum.ToObject turns the stored integer back into T even when the number
                    // names no member.
                    return Enum.ToObject(typeof(T), PlayerPrefs.GetInt(key, Convert.ToInt32(fallback)));
                default:
                    return PlayerPrefs.GetString(key, fallback as string);
            }
        }

        /// <summary>
        /// Mirrors Load, with the value's runtime type picking the setter; the two switches must
        /// map types identically, or a saved value reads back under a different type.
        /// </summary>
        private static void Save<T>(string key, T value)
        {
            switch (value)
            {
                case bool flag:
                    PlayerPrefs.SetInt(key, flag ? 1 : 0);
                    break;
                case int number:
                    PlayerPrefs.SetInt(key, number);
                    break;
                case float number:
                    PlayerPrefs.SetFloat(key, number);
                    break;
                case Enum _:
                    PlayerPrefs.SetInt(key, Convert.ToInt32(value));
                    break;
                default:
                    PlayerPrefs.SetString(key, value as string);
                    break;
            }

            // Writes to disk on every effective change.
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Top-level settings; the three groups are created in the constructor and forward their
    /// changes into OnSettingsChanged.
    /// </summary>
    public class ClientSettings : PersistedSettings, IClientSettings
    {
        /// <summary>
        /// Root prefix that the groups extend, giving keys such as Settings/Gamepad/AutoPath.
        /// </summary>
        private const string Prefix = "Settings/";

        public ClientSettings()
            : base(Prefix, null)
        {
            Debug = new ClientDebugSettings(Prefix + "Debug/", RaiseSettingsChanged);
            Cheats = new ClientCheatSettings(Prefix + "Cheats/", RaiseSettingsChanged);
            Gamepad = new ClientGamepadSettings(Prefix + "Gamepad/", RaiseSettingsChanged);
            // Applies the stored frame-rate cap at startup, since the setter that normally applies
            // it does not run on load; the default -1 leaves Unity's platform default in place.
            Application.targetFrameRate = TargetFramerate;
        }

        /// <summary>
        /// Raised for changes in this class and in all three groups.
        /// </summary>
        public event Action OnSettingsChanged;

        public ClientDebugSettings Debug { get; }

        public ClientCheatSettings Cheats { get; }

        public ClientGamepadSettings Gamepad { get; }

        public UISize UISize
        {
            get => Get(nameof(UISize), UISize.Default);
            set => Set(nameof(UISize), value);
        }

        public GraphicsQuality GraphicsQuality
        {
            get => Get(nameof(GraphicsQuality), GraphicsQuality.High);
            set => Set(nameof(GraphicsQuality), value);
        }

        public EnergySaveType EnergySave
        {
            get => Get(nameof(EnergySave), EnergySaveType.Off);
            set => Set(nameof(EnergySave), value);
        }

        public int TargetFramerate
        {
            get => Get(nameof(TargetFramerate), -1);
            set
            {
                // Applied to the engine before Set, so the engine is updated even when Set finds
                // the value unchanged and returns early.
                Application.targetFrameRate = value;
                Set(nameof(TargetFramerate), value);
            }
        }

        public bool UseVSync
        {
            get => Get(nameof(UseVSync), true);
            set => Set(nameof(UseVSync), value);
        }

        public bool EnableBloom
        {
            get => Get(nameof(EnableBloom), true);
            set => Set(nameof(EnableBloom), value);
        }

        public bool EnableDOF
        {
            get => Get(nameof(EnableDOF), true);
            set => Set(nameof(EnableDOF), value);
        }

        public bool EnableMods
        {
            get => Get(nameof(EnableMods), false);
            set => Set(nameof(EnableMods), value);
        }

        public float MasterVolume
        {
            get => Get(nameof(MasterVolume), 100f);
            set => Set(nameof(MasterVolume), value);
        }

        public bool EnableCloseupCamera
        {
            get => Get(nameof(EnableCloseupCamera), true);
            set => Set(nameof(EnableCloseupCamera), value);
        }

        public bool BattleSlowmotionExit
        {
            get => Get(nameof(BattleSlowmotionExit), true);
            set => Set(nameof(BattleSlowmotionExit), value);
        }

        public bool ShowWinter2022ThemeInMainMenu
        {
            get => Get(nameof(ShowWinter2022ThemeInMainMenu), false);
            set => Set(nameof(ShowWinter2022ThemeInMainMenu), value);
        }

        public bool LevelEditorAutoLoadPrevious
        {
            get => Get(nameof(LevelEditorAutoLoadPrevious), false);
            set => Set(nameof(LevelEditorAutoLoadPrevious), value);
        }

        public bool LevelEditorShowGizmos
        {
            get => Get(nameof(LevelEditorShowGizmos), true);
            set => Set(nameof(LevelEditorShowGizmos), value);
        }

        public bool UseAdventureMusicInLevelEditor
        {
            get => Get(nameof(UseAdventureMusicInLevelEditor), false);
            set => Set(nameof(UseAdventureMusicInLevelEditor), value);
        }

        public bool AllowLargerStackSizesInLevelEditor
        {
            get => Get(nameof(AllowLargerStackSizesInLevelEditor), false);
            set => Set(nameof(AllowLargerStackSizesInLevelEditor), value);
        }

        public string BattleOnlySelectedArmy
        {
            get => Get(nameof(BattleOnlySelectedArmy), string.Empty);
            // Null is turned into the empty string, so a cleared value is stored as empty text.
            set => Set(nameof(BattleOnlySelectedArmy), value ?? string.Empty);
        }

        public string StoredResolution
        {
            get => Get(nameof(StoredResolution), string.Empty);
            set => Set(nameof(StoredResolution), value ?? string.Empty);
        }

        public float GetRenderScale(GraphicsQuality quality, float defaultValue)
        {
            // Each quality level has its own key, for example Settings/RenderScale/High; the float
            // default selects the float load path.
            return Get("RenderScale/" + quality, defaultValue);
        }

        public void SetRenderScale(GraphicsQuality quality, float value)
        {
            Set("RenderScale/" + quality, value);
        }

        protected override void OnValueChanged()
        {
            // Routes top-level changes to the same event that the groups' callbacks raise.
            RaiseSettingsChanged();
        }

        private void RaiseSettingsChanged()
        {
            OnSettingsChanged?.Invoke();
        }
    }

    /// <summary>
    /// Debug options stored under Settings/Debug/; changes go to the callback supplied by
    /// ClientSettings.
    /// </summary>
    public class ClientDebugSettings : PersistedSettings
    {
        public ClientDebugSettings(string prefix, Action changed)
            : base(prefix, changed)
        {
        }

        // Content of this profile and every narrower one is offered.
        public ContentProfileType ContentProfile
        {
            // Defaults to Playtest when nothing is stored; WielderCodexProvider filters factions
            // against this value.
            get => Get(nameof(ContentProfile), ContentProfileType.Playtest);
            set => Set(nameof(ContentProfile), value);
        }

        public bool CriticalHits
        {
            get => Get(nameof(CriticalHits), true);
            set => Set(nameof(CriticalHits), value);
        }

        public float SpellDelay
        {
            // Stored as a float with a zero default, so a missing key means no delay.
            get => Get(nameof(SpellDelay), 0f);
            set => Set(nameof(SpellDelay), value);
        }

        public bool DisableAdventureHoverIndicators
        {
            get => Get(nameof(DisableAdventureHoverIndicators), false);
            set => Set(nameof(DisableAdventureHoverIndicators), value);
        }

        public bool DisableAutomaticWielderSelection
        {
            get => Get(nameof(DisableAutomaticWielderSelection), false);
            set => Set(nameof(DisableAutomaticWielderSelection), value);
        }

        public bool DisableBattleAI
        {
            get => Get(nameof(DisableBattleAI), false);
            set => Set(nameof(DisableBattleAI), value);
        }

        public bool DisableBattleStackSizes
        {
            get => Get(nameof(DisableBattleStackSizes), false);
            set => Set(nameof(DisableBattleStackSizes), value);
        }

        public bool DisableBattleUIAndHoverElements
        {
            get => Get(nameof(DisableBattleUIAndHoverElements), false);
            set => Set(nameof(DisableBattleUIAndHoverElements), value);
        }

        public bool DisableBattleVictoryPopup
        {
            get => Get(nameof(DisableBattleVictoryPopup), false);
            set => Set(nameof(DisableBattleVictoryPopup), value);
        }

        public bool DisableGamepadCrosshair
        {
            get => Get(nameof(DisableGamepadCrosshair), false);
            set => Set(nameof(DisableGamepadCrosshair), value);
        }

        public bool DisableStoryLetterbox
        {
            get => Get(nameof(DisableStoryLetterbox), false);
            set => Set(nameof(DisableStoryLetterbox), value);
        }

        public bool DisableTooltips
        {
            get => Get(nameof(DisableTooltips), false);
            set => Set(nameof(DisableTooltips), value);
        }

        public bool DisableWindEffects
        {
            get => Get(nameof(DisableWindEffects), false);
            set => Set(nameof(DisableWindEffects), value);
        }

        public bool EnableMoveToPosition
        {
            get => Get(nameof(EnableMoveToPosition), false);
            set => Set(nameof(EnableMoveToPosition), value);
        }

        public bool FastForwardCutscenes
        {
            get => Get(nameof(FastForwardCutscenes), false);
            set => Set(nameof(FastForwardCutscenes), value);
        }

        public bool ShowAudioEmitters
        {
            get => Get(nameof(ShowAudioEmitters), false);
            set => Set(nameof(ShowAudioEmitters), value);
        }

        public bool ShowAudioListener
        {
            get => Get(nameof(ShowAudioListener), false);
            set => Set(nameof(ShowAudioListener), value);
        }

        public bool ShowCartographyAudioVisualizer
        {
            get => Get(nameof(ShowCartographyAudioVisualizer), false);
            set => Set(nameof(ShowCartographyAudioVisualizer), value);
        }

        public bool ShowExtensiveWWiseLogs
        {
            get => Get(nameof(ShowExtensiveWWiseLogs), false);
            set => Set(nameof(ShowExtensiveWWiseLogs), value);
        }

        public bool ShowStatsMonitor
        {
            get => Get(nameof(ShowStatsMonitor), false);
            set => Set(nameof(ShowStatsMonitor), value);
        }

        public bool ToggleUIHotkeyAlwaysActive
        {
            get => Get(nameof(ToggleUIHotkeyAlwaysActive), false);
            set => Set(nameof(ToggleUIHotkeyAlwaysActive), value);
        }
    }

    /// <summary>
    /// Cheat toggles under Settings/Cheats/, all off by default.
    /// </summary>
    public class ClientCheatSettings : PersistedSettings
    {
        public ClientCheatSettings(string prefix, Action changed)
            : base(prefix, changed)
        {
        }

        public bool MaxedOutResources
        {
            get => Get(nameof(MaxedOutResources), false);
            set => Set(nameof(MaxedOutResources), value);
        }

        public bool UnlockAllCampaignMaps
        {
            get => Get(nameof(UnlockAllCampaignMaps), false);
            set => Set(nameof(UnlockAllCampaignMaps), value);
        }
    }

    /// <summary>
    /// Gamepad options under Settings/Gamepad/; gamepad use and auto path default on, auto path on
    /// release off.
    /// </summary>
    public class ClientGamepadSettings : PersistedSettings
    {
        public ClientGamepadSettings(string prefix, Action changed)
            : base(prefix, changed)
        {
        }

        public bool EnableGamepad
        {
            get => Get(nameof(EnableGamepad), true);
            set => Set(nameof(EnableGamepad), value);
        }

        public bool AutoPath
        {
            get => Get(nameof(AutoPath), true);
            set => Set(nameof(AutoPath), value);
        }

        public bool AutoPathOnRelease
        {
            get => Get(nameof(AutoPathOnRelease), false);
            set => Set(nameof(AutoPathOnRelease), value);
        }
    }
}
