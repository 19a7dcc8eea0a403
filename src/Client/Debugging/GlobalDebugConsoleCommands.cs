/*
 * Developer console commands, registered through Quantum Console attributes, that act on injected
 * game services: campaign progress, localization, server command statistics, AI tuning,
 * achievements, tracked debug values and game config. Most commands forward to one injected
 * service or flip a debug setting, and either return a reply string for the console or act
 * silently. Services arrive by Zenject field injection, so commands rely on injection having run.
 * Besides the services, the instance holds two flags: one that Update turns into a thrown
 * exception on the next frame, and one that mirrors the server statistics toggle.
 */
using System;
using System.Linq;
using System.Text;
using QFSW.QC;
using Fennelia.Cartography;
using Fennelia.Cartography.Rendering;
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Main;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Ai.Adventure.Builder;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Debugging;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using UnityEngine.Pool;
using Zenject;

namespace SongsOfConquest.Client.Debugging
{
    public class GlobalDebugConsoleCommands : MonoBehaviour
    {
        [Inject] private IClientSettings _clientSettings;
        [Inject] private INetworkProjectUpdater _networkProjectUpdater;
        [Inject] private IAiSettings _aiSettings;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private ILanguageManifest _languageManifest;
        [Inject] private ICodexMenu _codexMenu;
        [Inject] private Audio.IHotlinkManager _hotlinkManager;
        [Inject] private ILeakTracker _leakTracker;
        [Inject] private IGameConfig _gameConfig;
        [Inject] private ILavaNetManager _lavaNetManager;
        [Inject] private IAchievementManager _achievementManager;
        [Inject] private DebugTrackValues _debugTrackValues;
        [Inject] private MainMenuManagerContainer _mainMenuManagerContainer;
        [Inject] private ICampaignManifest _campaignManifest;
        [Inject] private ICampaignStateHandler _campaignStateHandler;
        [Inject] private IAiDifficultySettings _aiDifficultySettings;
        
        /// <summary>
        /// Set by throw-exception and consumed by Update, so the test exception is thrown from
        /// Unity's frame loop rather than inside the console command.
        /// </summary>
        private bool _shouldThrowException;
        
        /// <summary>
        /// Starts false and is flipped only by toggle-server-command-stats; the value sent to the
        /// server is derived from it, not read back.
        /// </summary>
        private bool _commandCollectionEnabled;

        void Update()
        {
            if (_shouldThrowException)
            {
                // Cleared before throwing so the exception fires once instead of on every frame.
                _shouldThrowException = false;
                throw new ArgumentException("This is a developer exception used for testing!");
            }
        }
        
        /// <summary>
        /// Get and Save are asynchronous and chained through Wait callbacks, so the returned
        /// message only means the work was started; success shows up per campaign in the log.
        /// </summary>
        [QFSW.QC.Command(Alias = "complete-all-campaigns")]
        string CompleteAllCampaigns()
        {
            // Starts one load-modify-save chain per campaign without waiting for earlier chains to
            // finish.
            foreach (var campaignIdentifier in _campaignManifest.GetAllCampaignIdentifiers())
            {
                _campaignStateHandler.Get(campaignIdentifier, true).Wait(campaignState =>
                {
                    foreach (var campaignLevelState in campaignState.Levels)
                    {
                        campaignLevelState.IsCompleted = true;
                        campaignLevelState.IsLocked = false;
                    }

                    // Save starts only inside the Get callback, after every level was changed, so
                    // the saved state contains the changes.
                    _campaignStateHandler.Save(campaignState).Wait(() =>
                    {
                        Debug.Log($"Successfully set campaign:{campaignIdentifier} as completed an unlocked!");
                    });
                });
            }
            return $"Started the process of setting all the campaigns as completed! Check the logs in the editor.";
        }
        
        [QFSW.QC.Command(Alias = "complete-campaign")]
        string CompleteCampaign(string campaign)
        {
            ICampaignDefinition campaignDefinition = _campaignManifest.GetCampaign(campaign);
            // The state lookup uses the Identifier from the manifest definition rather than the
            // raw argument text.
            _campaignStateHandler.Get(campaignDefinition.Identifier, true).Wait(campaignState =>
            {
                foreach (var campaignLevelState in campaignState.Levels)
                {
                    campaignLevelState.IsCompleted = true;
                    campaignLevelState.IsLocked = false;
                }

                _campaignStateHandler.Save(campaignState).Wait(() =>
                {
                    Debug.Log($"Successfully set campaign:{campaignDefinition.Identifier} as completed an unlocked!");
                });
            });
            return $"Started the process of setting the campaign as completed! Check the logs in the editor.";
        }

        [QFSW.QC.Command(Alias = "switch-menu-node")]
        [CommandDescription("Switch view node in the main menu")]
        private string SwitchMainMenuNode(string nodeName)
        {
            // Without a container or a current manager the command returns the red error instead
            // of switching.
            if (_mainMenuManagerContainer != null && _mainMenuManagerContainer.CurrentManager != null)
            {
                _mainMenuManagerContainer.CurrentManager.SwitchViewNode(nodeName);
                return $"Switched node to {nodeName}"; 
            }

            return "<color=red> There is no main menu manager available!</color>";
        }
        
        [QFSW.QC.Command("server-command-stats-to-file")]
        [CommandDescription("Store server command statistics")]
        private string StoreServerCommandStats(string filePath)
        {
            // Requires a running game in which this client holds the server object; anyone else
            // gets the red error string.
            if (_lavaNetManager.currentGame != null && _lavaNetManager.currentGame.server != null)
            {
                _lavaNetManager.currentGame.server.Commands.StoreCommandStatisticsToFile(filePath);
                return $"Successfully stored the server command stats to: <color=green>{filePath}</color>";
            }

            return "<color=red> Cannot turn this on if you are not the server!!</color>";
        }
        
        [QFSW.QC.Command("toggle-server-command-stats")]
        [CommandDescription("Toggle the collection of server command statistics")]
        private string ToggleServerCommandStatsCollection()
        {
            if (_lavaNetManager.currentGame != null && _lavaNetManager.currentGame.server != null)
            {
                // The local flag is flipped and its new value pushed to the server, so the first
                // call enables collection and the next disables it.
                _commandCollectionEnabled = !_commandCollectionEnabled;
                _lavaNetManager.currentGame.server.Commands.EnableCommandStatisticsCollection(_commandCollectionEnabled);
                return "Successfully turned on collection of command statistics on the server";
            }

            return "<color=red> Cannot turn this on if you are not the server!!</color>";
        }
        
        [Command("toggle-collect-missing-translations")]
        [CommandDescription("Toggles the collection of missing translations")]
        string ToggleCollectMissingTranslations()
        {
            // Overload under the same command name; null means no continuous file path, so the
            // reply points to save-missing-translations instead.
            return ToggleCollectMissingTranslationsWithPath(null);
        }
        
        [Command("toggle-collect-missing-translations")]
        [CommandDescription("Toggles the collection of missing translations")]
        string ToggleCollectMissingTranslationsWithPath(string filePath)
        {
            // Passes the negation of the current state, so each call flips collection on or off.
            _localizationHandler.EnableCollectingMissingTranslations(!_localizationHandler.IsCollectingMissingTranslations, filePath);

            // The state is read again after the call, so the reply reflects what the handler ended
            // up with.
            if (_localizationHandler.IsCollectingMissingTranslations)
            {
                var response = $"The system is <color=green>now collecting</color> missing translations.";

                // A non-empty path selects the continuous-save wording; null or empty selects the
                // manual-save hint.
                if (!string.IsNullOrEmpty(filePath))
                {
                    response += $" It will try and store <color=green>continuously</color> whilst playing to path :<color=green>{filePath}</color>";
                }
                else
                {
                    response += $" Use <color=green>save-missing-translations</color> command to store to file";
                }
                return response;
            }

            return $"The system <color=red>stopped collecting</color> missing translations and have deleted its memory.";
        }
        
        [Command("save-missing-translations")]
        [CommandDescription("Stores all the found missing translations to file")]
        string SaveMissingTranslations(string filePath)
        {
            _localizationHandler.SaveMissingTranslationsToFile(filePath);
            return $"Stored missing translations to file:{filePath}"; 
        }
        
        [Command("simulate-network-timeout")]
        [CommandDescription("Simulates a network timeout for X seconds.")]
        void SimulateNetworkTimeout(float seconds)
        {
            _networkProjectUpdater.SimulateClientTimeout(seconds);
        }

        [Command("set-debug-stats-monitor")]
        [CommandDescription("Shows or hides the stats monitor in the lower right corner.")]
        void ToggleStatsMonitor()
        {
            // Only flips the setting; DebugStatsMonitor rebuilds or removes its monitor when it
            // receives OnSettingsChanged.
            _clientSettings.Debug.ShowStatsMonitor = !_clientSettings.Debug.ShowStatsMonitor;
        }

        [Command("change-language")]
        [CommandDescription("Changes the Localization Language")]
        string ChangeLanguage(string languageCode)
        {
            var language = _languageManifest.GetForLanguageCode(languageCode);
            // Accepted only when the manifest knows the code and the language's content profile is
            // included in the current debug profile; otherwise the red failure message is
            // returned.
            if (language != null && _clientSettings.Debug.ContentProfile.IsIncludedInProfile(language.ContentProfile))
            {
                _localizationHandler.SetCurrentLanguage(language);
                return $"Successfully changed the language to:{language.LanguageCode}!";
            }

            return $"<color=red>Failed to change the language to {languageCode}! Have you switched to the correct content profile in options->debug?</color>";
        }
        
        [Command("set-content-profile")]
        [CommandDescription("Sets the current content profile of the game.")]
        void SetContentProfile(ContentProfileType profileType)
        {
            // Both change-language and list-all-languages filter by this profile, so changing it
            // changes which languages they accept or list.
            _clientSettings.Debug.ContentProfile = profileType;
        }
        
        [Command("set-timescale")]
        [CommandDescription("Sets the timescale")]
        void SetTimescale(float timescale)
        {
            // Unity's global time scale: 1 is normal speed, 0 stops scaled time, 2 runs it twice
            // as fast.
            Time.timeScale = timescale;
        }
        
        [Command("set-target-framerate")]
        [CommandDescription("Sets the maximum framerate")]
        void SetTargetFrameRate(int rate)
        {
            // Passed straight to Unity; for example 60 caps rendering at about 60 frames per
            // second.
            Application.targetFrameRate = rate;
        }
        
        [Command("list-all-languages")]
        [CommandDescription("Changes the Localization Language")]
        string ListLanguages()
        {
            var languages = string.Empty;
            // Same profile filter as change-language; each language code is followed by a newline.
            foreach (var language in _languageManifest.All.Where(x => _clientSettings.Debug.ContentProfile.IsIncludedInProfile(x.ContentProfile)))
            {
                languages += $"{language.LanguageCode}\n";
            }

            return languages;
        }

        [Command("toggle-wwise-logs")]
        [CommandDescription("Toggles extensive logging from wwise")]
        void ToggleWwiseLogs()
        {
            _clientSettings.Debug.ShowExtensiveWWiseLogs = !_clientSettings.Debug.ShowExtensiveWWiseLogs;
        }

        [Command("toggle-carto-audio-visualizer")]
        [CommandDescription("Toggles the cartography audio visualizer")]
        void ToggleCartographyAudioVisualizer()
        {
            _clientSettings.Debug.ShowCartographyAudioVisualizer = !_clientSettings.Debug.ShowCartographyAudioVisualizer;
        }

        [Command(Alias = "set-map-quality")]
        string SetCartoQuality(int quality)
        {
            // The argument is an index into EnumUtility's Values, not the enum's numeric value; 0
            // picks the entry at index 0, and the same index picks the name for the reply.
            CartographyConstants.quality = EnumUtility<CartographyQuality>.Values[quality];
            return $"Set quality to {EnumUtility<CartographyQuality>.Names[quality]}";
        }
        
        [Command("show-codex")]
        [CommandDescription("Shows the codex")]
        void ShowCodex()
        {
            _codexMenu.Show();
        }
        
        [Command("list-all-skills")]
        [CommandDescription("Lists all available skills in the game")]
        string ListAllSkills()
        {
            var skillTypes = string.Empty;
            // Enum.GetValues returns the values sorted by underlying value; Aggregate appends each
            // name and a newline onto the empty seed.
            return ((SkillTypes[]) Enum.GetValues(typeof(SkillTypes))).Aggregate(skillTypes, (current, skillType) => current + $"{skillType.ToString()}\n");
        }
        
        [Command("accept-multiplayer-invite")]
        [CommandDescription("accepts an invitation to a multiplayer game")]
        void AcceptMultiplayerInvite(string connectString)
        {
            _hotlinkManager.AcceptMultiplayerInvite(connectString);
        }
        
        [Command("throw-exception")]
        [CommandDescription("throws an exception")]
        void ThrowException()
        {
            // Only arms the flag; Update throws on the next frame.
            _shouldThrowException = true;
        }
        
        [Command("set-ai-min-options-per-frame")]
        [CommandDescription("Set minimum number of options to calculate per frame for AI processing, higher reduces worst case at the cost of framerate")]
        void SetAiMinOptionsPerFrame(int minOptionsPerFrame)
        {
            _aiSettings.Processing.MinNumOptionsPerFrame = minOptionsPerFrame;
        }
        
        [Command("set-ai-min-considerations-per-frame")]
        [CommandDescription("Set minimum number of considerations to calculate per frame for AI processing, higher reduces worst case at the cost of framerate")]
        void SetAiMinConsiderationsPerFrame(int minConsiderationsPerFrame)
        {
            _aiSettings.Processing.MinNumConsiderationsPerFrame = minConsiderationsPerFrame;
        }
        
        [Command("set-ai-provider-breakpoint")]
        [CommandDescription("Sets a specific provider to break on when debug AI options is turned on.")]
        string SetProviderToBreakOn(string provider)
        {
            // Only the literal "buildings" is recognised; any other text clears the breakpoint and
            // reports failure.
            if (provider == "buildings")
            {
                var assembly = typeof(AiBuildingsProvider).Assembly;
                // The full type name is assembled from nameof pieces and looked up in the assembly
                // that defines AiBuildingsProvider.
                _aiSettings.Processing.ProviderToBreakOn = assembly.GetType($"{nameof(SongsOfConquest)}.{nameof(Common)}.{nameof(Common.Ai)}.{nameof(Common.Ai.Adventure)}.{nameof(Common.Ai.Adventure.Builder)}.{nameof(AiBuildingsProvider)}");
                
                return "Set to break on buildings provider.";
            }

            _aiSettings.Processing.ProviderToBreakOn = null;

            return "Failed to find a provider.";
        }
        
        [Command("toggle-leaks")]
        [CommandDescription("Toggles showing tracked scene contexts on screen.")]
        void ToggleLeaksInfo()
        {
            _leakTracker.DisplayInValueMonitor = !_leakTracker.DisplayInValueMonitor;
        }
        
        [Command("print-scene-contexts")]
        [CommandDescription("Prints tracked scene contexts and their systems.")]
        void PrintTrackedSceneContexts()
        {
            _leakTracker.PrintTrackedSceneContexts();
        }

        [Command("garbage-collect")]
        [CommandDescription("Forces garbage collection and awaits pending finalizers.")]
        void GarbageCollect()
        {
            // Collect, wait for finalizers, then collect again: objects kept alive only until
            // their finalizer ran are reclaimed in the second pass.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
        }
        
        [Command("set-gameconfig")]
        [CommandDescription("Sets a value in the game config")]
        public void SetGameConfig(string path, string value)
        {
            // In a networked game the change is sent to the server as an UpdateGameConfigCommand
            // request, and a client without the server object only logs an error; outside a game
            // the local config is set directly.
            if (_lavaNetManager.currentGame != null)
            {
                if (_lavaNetManager.currentGame.server == null)
                {
                    Debug.LogError("Cannot set the game config if you are not the server!!");
                    return;
                }
                // The path and value strings are forwarded as given, with no parsing here.
                _lavaNetManager.currentGame.server.Commands.SendRequest(new UpdateGameConfigCommand.Request()
                {
                    Path = path,
                    Value = value
                });
                return;
            }
            _gameConfig.SetValue(path, value);
        }

        [Command("complete-achievement")]
        [CommandDescription("Completes an achievement")]
        void CompleteAchievement(AchievementName achievementName)
        {
            _achievementManager.Complete(achievementName);
        }

        [Command("set-achievement-progress")]
        [CommandDescription("Completes an achievement")]
        void SetAchievementProgress(AchievementName achievementName, int progress)
        {
            // Progress is passed through unchanged to the achievement manager.
            _achievementManager.SetProgress(achievementName, progress);
        }

        [Command("track-debug-value")]
        [CommandDescription("Start showing tracked value")]
        void EnableDebugTrackValue(DebugTrackValues.DebugStats debugStat)
        {
            _debugTrackValues.EnableStats(debugStat);
        }

        [Command("untrack-debug-value")]
        [CommandDescription("Stop showing tracked value")]
        void DisableDebugTrackValue(DebugTrackValues.DebugStats debugStat)
        {
            _debugTrackValues.DisableStats(debugStat);
        }

        [Command("toggle-debug-track-value")]
        [CommandDescription("Toggle showing tracked value")]
        void ToggleDebugTrackValue(DebugTrackValues.DebugStats debugStat)
        {
            _debugTrackValues.ToggleStats(debugStat);
        }

        [Command("track-all-debug-values")]
        [CommandDescription("Start showing ALL tracked value")]
        void EnableAllDebugTrackValues()
        {
            // Uses the All member in one call rather than enabling stats one by one; None below
            // does the reverse.
            _debugTrackValues.SetStats(DebugTrackValues.DebugStats.All);
        }

        [Command("untrack-all-debug-value")]
        [CommandDescription("Stop showing ALL tracked value")]
        void DisableAllDebugTrackValues()
        {
            _debugTrackValues.SetStats(DebugTrackValues.DebugStats.None);
        }

        [Command("enable-track-debug-save")]
        [CommandDescription("Enable/Disable saving on the tracked values between sessions")]
        void SetSaveDebugTrackValues(bool enable)
        {
            _debugTrackValues.SetSaving(enable);
        }

        [Command("list-track-debug-values")]
        [CommandDescription("Display a list for all the tracked values")]
        string ListDebugTrackValues()
        {
            // Borrows a pooled StringBuilder; the returned handle goes back to the pool in
            // finally, so the builder is shared across uses.
            var sbResult = GenericPool<StringBuilder>.Get(out var sb);

            try
            {
                // A pooled builder can still hold text from an earlier use, so it is emptied
                // first.
                sb.Length = 0;

                var values = EnumUtility<DebugTrackValues.DebugStats>.Values;
                // Starts null so nothing precedes the first name; after that ", " goes before each
                // further name, so stats A, B, C give "A, B, C".
                string separator = null;
                for (int i = 0; i < values.Length; i++)
                {
                    var value = values[i];

                    // None and All are skipped so only individual stats are listed.
                    if (value == DebugTrackValues.DebugStats.None ||
                        value == DebugTrackValues.DebugStats.All)
                        continue;

                    if (separator != null)
                    {
                        sb.Append(separator);
                    }
                    else
                    {
                        separator = ", ";
                    }

                    sb.Append(EnumUtility<DebugTrackValues.DebugStats>.GetName(value));
                }

                // ToString copies the text out before finally returns the builder to the pool.
                return sb.ToString();
            }
            finally
            {
                sbResult.Dispose();
            }
        }

        [Command("help-track-debug-values")]
        [CommandDescription("Show a list for all the tracked values")]
        string HelpDebugTrackValues(DebugTrackValues.DebugStats debugStat)
        {
            return _debugTrackValues.Help(debugStat);
        }

        [Command("log-ai-difficulties")]
        [CommandDescription("Logs all the ai difficulties")]
        string LogAiDifficulties()
        {
            return _aiDifficultySettings.GetLogString();
        }

        [Command("log-ai-difficulty-feature")]
        [CommandDescription("Logs a specific feature of the ai difficulties")]
        string LogAiDifficulties(AiDifficultySettingFeature feature)
        {
            // Overload under another command name that limits the log to one feature.
            return _aiDifficultySettings.GetLogString(feature);
        }
    }
}
