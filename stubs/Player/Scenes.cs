// Stand-in for the game's scene files: which installers and root components each scene's SceneContext holds.
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest;
using SongsOfConquest.Client.Adventure.Debugging;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Ai.Debug;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using Zenject;

namespace EnginePlayer
{
    public class SceneDefinition
    {
        // ScriptableObjectInstallers and MonoInstallers of the scene's SceneContext, by full type name ("A+B": installer A's object carries component B).
        public string[] Installers = new string[0];
        // Components that stand at the scene's root, one object each, by full type name ("A+B": both on one object).
        public string[] Components = new string[0];
        // The loaded scene whose context is the parent of this one's (the scene's parent contract); none: the project context.
        public string Parent;
        // The installers on a GameObjectContext that a scene object's field holds, by "Object/field" (the context's prefab data).
        public Dictionary<string, string[]> Contexts = new Dictionary<string, string[]>();
        // The length of a serialized array that the scene data fills, by "Owner/field" (the class holding the field anywhere in the scene or its prefabs, "Outer+Inner" for a nested class): that many blank placeholders.
        public Dictionary<string, int> ArraySizes = new Dictionary<string, int>();
    }

    public static class Scenes
    {
        public const string First = "MainMenu";

        // The menu system and its popups, as the main menu scene holds them; every scene with menus holds the same set.
        private static readonly string[] MenuSystem =
        {
            "SongsOfConquest.Client.Menu.MenuSystemInstaller",
            "SongsOfConquest.Client.Menu.PauseMenuUIBlockerInstaller",
            "_8_UILayer.ClientView.Menu.Paus.PauseMenuInstaller",
            "SongsOfConquest.Client.Menu.SaveLoadGameMenuInstaller",
            "SongsOfConquest.Client.Menu.TutorialInstaller",
            "SongsOfConquest.Client.Menu.Options.OptionsMenuInstaller",
            "SongsOfConquest.Client.Menu.CodexMenuInstaller",
            "SongsOfConquest.Client.Menu.BugReporting.BugReporterController",
            "SongsOfConquest.Client.Menu.Gamepad.GamepadMenuInstaller",
            "SongsOfConquest.Client.Menu.Popup.PopupMenuInstaller",
            "SongsOfConquest.Client.Menu.Popup.QuitToDesktopPopupInstaller",
            "SongsOfConquest.Client.Menu.BlockingSystemMessageMenuInstaller",
            "SongsOfConquest.Client.SystemPopupInstaller",
        };

        // The global console commands stand beside the menu system's confirm popup in every scene that has one.
        private const string GlobalCommands = "SongsOfConquest.Client.Debugging.GlobalDebugConsoleCommands";

        private static readonly string[] MenuSystemWithoutTutorial = MenuSystem.Where(x => !x.EndsWith(".TutorialInstaller")).ToArray();

        private static string[] With(params string[][] parts) => parts.SelectMany(x => x).ToArray();

        public static readonly Dictionary<string, SceneDefinition> Table = new Dictionary<string, SceneDefinition>
        {
            ["MainMenu"] = new SceneDefinition
            {
                Components = new[] { "UnityEngine.Camera", "SongsOfConquest.Client.Menu.ConfirmPopup", GlobalCommands },
                Installers = With(new[] { "EnginePlayer.MenuTooltipInstaller" }, MenuSystem, new[]
                {
                    "SongsOfConquest.Client.Menu.Main.MainMenuSceneInstaller",
                    "SongsOfConquest.Client.Audio.MusicSceneInstaller",
                }),
            },
            ["BattleOnlyQuickPlayScene"] = new SceneDefinition
            {
                Components = new[]
                {
                    "SongsOfConquest.Client.Menu.ConfirmPopup", GlobalCommands,
                    // The menu holds the save-army popup of its army editor.
                    "SongsOfConquest.Client.BattleOnly.BattleOnlyQuickPlayMenu+SongsOfConquest.Client.BattleOnly.ArmyCreatorSaveArmyPopup",
                },
                Installers = MenuSystem,
                // The army editor's troop draft (a warrior and a veteran of each of a faction's eight troops) and its seven troop slots.
                ArraySizes = { ["ArmyCreatorTroopDraft/_troopEntries"] = 16, ["ArmyCreatorArmyContainer/_troopEntries"] = 7 },
            },
            ["LoadingScreen"] = new SceneDefinition
            {
                Installers = new[] { "SongsOfConquest.Client.Menu.LoadingScreenInstaller" },
            },
            ["AdventureLobbyScene"] = new SceneDefinition
            {
                Parent = "MainMenu",
                Components = new[] { "SongsOfConquest.Client.Menu.LobbyNavigation", "SongsOfConquest.Client.Lobby.LobbyMapSettings", "SongsOfConquest.Client.Menu.Popup.ReportPlayerPopup", "SongsOfConquest.Client.Adventure.Menu.ModsIoButton" },
                Installers = new[]
                {
                    "SongsOfConquest.Client.Menu.Utils.MenuFactoryCollectionInstaller",
                    "SongsOfConquest.Client.Adventure.Menu.Lobby.LobbyMenuSceneInstaller",
                    "SongsOfConquest.Client.Adventure.Menu.Lobby.LobbyMenuButtonsInstaller",
                    "SongsOfConquest.Client.Adventure.Menu.Lobby.LobbyMapSettingsMenuInstaller",
                    "SongsOfConquest.Client.Adventure.Menu.Lobby.LobbyPlayerMenuInstaller",
                },
            },
            ["AudioTesterPlayground"] = new SceneDefinition
            {
                Components = new[] { "AudioTesterPlayground" },
            },
            ["MapEntityPlayground"] = new SceneDefinition
            {
                Components = new[] { "SongsOfConquest.Tools.MapEntityPlaygroundMenu" },
            },
            ["TroopEffectPlayground"] = new SceneDefinition
            {
                Components = new[] { "SongsOfConquest.Tools.Effects.TroopEffectPlaygroundSettings", "SongsOfConquest.Tools.Effects.TroopEffectPlaygroundSpellMenu" },
                Installers = new[] { "SongsOfConquest.Tools.Effects.EffectPlaygroundListInstaller" },
            },
            ["TroopView"] = new SceneDefinition
            {
                Installers = new[] { "SongsOfConquest.Tools.Troops.TroopViewInstaller" },
            },
            ["HostilesPlayground"] = new SceneDefinition
            {
                Installers = new[]
                {
                    "SongsOfConquest.Client.SystemPopupInstaller",
                    "SongsOfConquest.Client.Menu.Utils.MenuFactoryCollectionInstaller",
                    "SongsOfConquest.Client.Adventure.Commander.NeutralArmySettings",
                    "TMP.HostilesPlaygroundControllerInstaller",
                },
            },
            // The dialogue tester: its key opens a sample dialogue.
            ["DialogueTester"] = new SceneDefinition
            {
                Components = new[] { "SongsOfConquest.Client.Menu.DialogueTesterSceneManager" },
                Installers = new[] { "SongsOfConquest.Client.Menu.DialogueMenuInstaller", "EnginePlayer.DialogueTesterInstaller" },
            },
            ["FactionUITester"] = new SceneDefinition
            {
                Components = new[] { "FactionUITester" },
            },
            ["BattleUITester"] = new SceneDefinition
            {
                Components = new[] { "SongsOfConquest.Tools.Battle.UI.BattleUITesterMenu" },
                Installers = new[] { "EnginePlayer.BattleStandInInstaller", "SongsOfConquest.Tools.Battle.UI.BattleUITesterMenuInstaller" },
            },
            ["CodexMenuPlayground"] = new SceneDefinition
            {
                Components = new[] { "SongsOfConquest.Client.Menu.ConfirmPopup", GlobalCommands, "SongsOfConquest.Client.Menu.CodexMenuPlaygroundStarter" },
                Installers = MenuSystem,
            },
            ["Adventure"] = new SceneDefinition
            {
                Components = new[] { "UnityEngine.Camera+Cinemachine.CinemachineBrain", "SongsOfConquest.Client.Menu.ConfirmPopup", GlobalCommands, "SongsOfConquest.Client.Menu.PlatformUserMenu", "SongsOfConquest.Client.Menu.Popup.ReportPlayerPopup", "SongsOfConquest.Client.Debugging.AdventureDebugConsoleCommands", "SongsOfConquest.Client.Adventure.UI.TeamQueueHUDBehaviour", "SongsOfConquest.Client.AtmosphereNS.DayNightCycle", "SongsOfConquest.Client.AtmosphereNS.RainWeatherEffect", "SongsOfConquest.Client.AtmosphereNS.WindWeatherEffect", "SongsOfConquest.Client.AtmosphereNS.ThunderWeatherEffect", "AdventureTurnTimerHUD", "SongsOfConquest.Client.UI.SceneTransitionHandler", "SongsOfConquest.Client.UI.UIRoundPingEffect", "GameLogHandleUI", "SongsOfConquest.Client.Adventure.GamepadCrosshair", "SongsOfConquest.Client.UI.ScrollWithGamepad+SongsOfConquest.Client.UI.UIScrollSpeedHandler", "SongsOfConquest.Client.UI.TitleTextLayoutElement", "SongsOfConquest.Client.View.ObjectRaycasterBehavior" },
                Installers = With(new[]
                {
                    "SongsOfConquest.Client.Gamestate.AdventureSceneStandInInstaller",
                    "SongsOfConquest.Client.Menu.TutorialInstaller",
                    "SongsOfConquest.Client.Adventure.AdventureSceneInstaller",
                    "SongsOfConquest.Client.Adventure.UI.AdventureHUDInstaller",
                    "SongsOfConquest.Client.Adventure.UI.CommanderHUDInstaller",
                    "SongsOfConquest.Client.Adventure.Minimap.MinimapHUDInstaller",
                }, MenuSystemWithoutTutorial, new[]
                {
                    "SongsOfConquest.Client.Adventure.Debugging.SceneDebuggerWindowManagerInstaller",
                    "SongsOfConquest.Client.Adventure.UI.KingdomInformationHUDInstaller",
                    "SongsOfConquest.Client.Menu.BugReporting.BugReporterButtonInstaller",
                    "SongsOfConquest.Client.Adventure.UI.NotificationHUDInstaller",
                    "SongsOfConquest.Client.Adventure.UI.ObjectivesHUDInstaller",
                    "SongsOfConquest.Client.Adventure.UI.TownListHUDInstaller",
                    "SongsOfConquest.Client.Menu.Options.OptionsButtonInstaller",
                    "SongsOfConquest.Client.Debugging.AIDebuggerButtonInstaller+SongsOfConquest.Client.UI.UIButton",
                    "SongsOfConquest.Client.Grid.GridInstaller",
                    "SongsOfConquest.Client.EmissionManifest",
                    "SongsOfConquest.Client.Path.LinePathInstaller",
                    "SongsOfConquest.Client.Audio.MusicSceneInstaller",
                    "SongsOfConquest.Client.Menu.DialogueMenuInstaller",
                    "SongsOfConquest.Client.Adventure.AdventureNameViewerInstaller+UnityEngine.Canvas",
                    "SongsOfConquest.Client.Adventure.Menu.AdventureMenuSystemInstaller",
                    "SongsOfConquest.Client.Menu.HostDisconnectMenuInstaller",
                    "SongsOfConquest.Spectating.InputSpectatingView",
                    "SongsOfConquest.Client.Adventure.EndTurnHUDInstaller",
                    "SongsOfConquest.Client.Menu.ClientDisconnectMenuInstaller",
                    "SongsOfConquest.Client.Target.LineTargetInstaller",
                    "SongsOfConquest.Client.UI.SpeechbubbleInstaller",
                }),
                // The level-up menu's prefab: a header over each of its three skill choices (left, middle, command); the turn queue's round text; the victory and defeat art of each faction (elf, human, orc, undead);
                // the end-turn HUD's button to the multiplayer match rules.
                ArraySizes = { ["CommanderLevelUpMenu+Settings/SkillChoiceHeaders"] = 3, ["TeamQueueHUDBehaviour/_roundTexts"] = 1, ["PostAdventureMenu/_victoryImages"] = 4, ["PostAdventureMenu/_defeatImages"] = 4, ["EndTurnHUD+Settings/MultiplayerOptionsButtons"] = 1, ["GamepadTroopManagementMenu/_troopPanels"] = 3, ["WielderBannerController/_banners"] = 3 },
            },
            ["OnlineGameListScene"] = new SceneDefinition
            {
                Parent = "MainMenu",
                Installers = new[] { "SongsOfConquest.Client.Adventure.Menu.GameListMenuInstaller" },
            },
            ["MainMenuContentScene"] = new SceneDefinition
            {
                Installers = new[] { "SongsOfConquest.Client.Menu.Main.MainMenuInstaller" },
                // Its root selection layer, last, wakes after the menus' own layers.
                Components = new[] { "SongsOfConquest.ClientView.Menu.Main.ReadURL", "SongsOfConquest.Client.Menu.Mods.MapOfTheWeek", "SongsOfConquest.Client.Menu.Main.SocialManagerInformationUI", "MainMenuThemeManager+Zenject.ZenjectBinding",
                    "SongsOfConquest.Client.UI.UISelectionLayer+UnityEngine.CanvasGroup" },
            },
            ["CampaignSelectScene"] = new SceneDefinition
            {
                Components = new[] { "SongsOfConquest.Client.Menu.ConfirmPopup", GlobalCommands },
                Installers = With(MenuSystem, new[]
                {
                    "SongsOfConquest.Client.Menu.CampaignSelectMenuInstaller",
                }),
            },
            ["CustomCampaignSelect"] = new SceneDefinition
            {
                Components = new[] { "SongsOfConquest.Client.Menu.ConfirmPopup", GlobalCommands },
                Installers = With(MenuSystem, new[]
                {
                    "SongsOfConquest.Client.Menu.CustomCampaignSelectMenu",
                }),
            },
            ["CampaignMapSelect"] = new SceneDefinition
            {
                Components = new[] { "SongsOfConquest.Client.Menu.ConfirmPopup", GlobalCommands, "EnginePlayer.CampaignMapNodes" },
                Installers = With(MenuSystem, new[]
                {
                    "SongsOfConquest.Client.Menu.CampaignMapSelectedInformationViewInstaller",
                }),
            },
            ["Cutscene"] = new SceneDefinition
            {
                Components = new[] { "SongsOfConquest.Client.Menu.Cutscenes.CutscenePlayer" },
                Installers = new[] { "SongsOfConquest.Client.Menu.Cutscenes.CutsceneSceneInstaller", "SongsOfConquest.Client.Menu.Cutscenes.SimpleCutscenePlayer" },
            },
            ["CreditsScene"] = new SceneDefinition
            {
                Components = new[] { "CreditsInstaller+CreditsDraghandler" },
            },
            ["ArmyCreator"] = new SceneDefinition
            {
                Components = new[] { "SongsOfConquest.Client.Menu.ConfirmPopup", GlobalCommands, "UnityEngine.Camera+CameraMouseFollow" },
                Installers = With(MenuSystem, new[]
                {
                    "SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector.BannerInstaller",
                    "SongsOfConquest.Client.View.Menu.ArmyCreator.ArmyCreatorInstaller",
                }),
                Contexts =
                {
                    ["ArmyCreatorInstaller/_factionSelectorContext"] = new[] { "SongsOfConquest.Client.View.Menu.ArmyCreator.FactionSelector.FactionSelectorInstaller", "SongsOfConquest.Client.View.Menu.ArmyCreator.FactionSelector.FactionButtonManagerInstaller" },
                    ["ArmyCreatorInstaller/_armySelectorContext"] = new[]
                    {
                        "SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector.ArmySelectorInstaller",
                        "SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector.TroopPickerInstaller",
                        "SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector.LayoutInstaller",
                        "SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector.SpellWindowInstaller",
                        "SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector.TreasuryWindowInstaller",
                        "SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector.TroopDraggerInstaller",
                        "SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector.UnitSlotManagerInstaller",
                        "SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector.CommanderPickerInstaller",
                    },
                },
                // One board position per unit slot of the army (ArmyCreatorInstaller's slot count).
                ArraySizes = { ["UnitSlotManagerInstaller/_slotTransforms"] = 9 },
            },
            ["Battle"] = new SceneDefinition
            {
                Components = new[] { "UnityEngine.Camera", "SongsOfConquest.Client.Menu.ConfirmPopup", GlobalCommands, "SongsOfConquest.Client.Battle.HUD.BattleEndTurnHUD+Zenject.ZenjectBinding", "SongsOfConquest.Client.Battle.Menu.BattleResultMenu", "SongsOfConquest.Client.Battle.HUD.BattleCommanderHUD+Zenject.ZenjectBinding", "SongsOfConquest.Client.Battle.HUD.BattleHUDCurrentTroopSpellUI", "SongsOfConquest.Client.Debugging.BattleDebugConsoleCommands", "BattleTurnTimerHUD", "BattleSiegeAmbienceManager", "SongsOfConquest.Client.View.Menu.PopupView+UnityEngine.CanvasGroup+Zenject.ZenjectBinding", "SongsOfConquest.Client.View.Menu.TeamListView", "SongsOfConquest.Client.View.MenuCollection+SongsOfConquest.Client.View.BaseMenu", "SongsOfConquest.Client.View.UI.UIScaler+UnityEngine.UI.CanvasScaler", "SongsOfConquest.Client.View.UI.UIBlinker+UnityEngine.UI.Image" },
                Installers = With(new[]
                {
                    "EnginePlayer.BattleStandInInstaller",
                    // The HUD's details drawer brings the menu widget factory, which the options menu then uses.
                    "SongsOfConquest.Client.Battle.HUD.BattleHUDInstaller",
                }, MenuSystem, new[]
                {
                    "SongsOfConquest.Client.Adventure.Debugging.SceneDebuggerWindowManagerInstaller",
                    "SongsOfConquest.Client.Battle.View.BattleViewInstaller",
                    "SongsOfConquest.Client.Battle.BattleNameViewerInstaller+UnityEngine.Canvas",
                    "SongsOfConquest.Client.View.Menu.MenuViewInstaller",
                    "SongsOfConquest.Client.Grid.GridInstaller",
                    "SongsOfConquest.Client.Audio.MusicSceneInstaller",
                    "SongsOfConquest.Client.Path.LinePathInstaller",
                }),
                // The commander HUD's auto-battle button, which hands its side to the computer.
                ArraySizes = { ["BattleCommanderHUD/_aiAutoBattleButtons"] = 1 },
            },
        };

        // The game's data assets that scene objects' fields hold, by "Type/field", wherever that type stands: a little of the data, so the codex lists an entry of each kind.
        public static readonly Dictionary<string, Action<object>> Assets = new Dictionary<string, Action<object>>
        {
            // The map cameras stand above the map's near edge, looking down onto it.
            ["SongsOfConquest.Client.Adventure.AdventureSceneInstaller/_cameraSettings"] = settings => PlaceCamera(settings, 16f),
            // The battle scene's path asset draws the battle's paths.
            ["Battle/LinePathInstaller"] = installer => Set(installer, ("_pathType", SongsOfConquest.Client.Path.LinePathInstaller.LinePathType.Battle)),
            // The camera's spots over the map behind the main menu, the title's first (where the camera starts), and the menu map of each faction.
            ["SongsOfConquest.Client.Menu.Main.MainMenuSceneInstaller/_mainMenuSettings"] = asset =>
            {
                var settings = (SongsOfConquest.Client.Menu.Main.MainMenuManager.Settings)asset;
                foreach ((string name, float x) in new[] { ("Title", 8f), ("Campaign", 2f), ("Multiplayer", 14f), ("Credits", 8f) })
                {
                    settings.ViewNodes.Add(new SongsOfConquest.Client.Menu.Main.MainMenuManager.ViewNode { Name = name, Position = new Vector3(x, name == "Credits" ? 30f : 20f, name == "Credits" ? 17.00623f : 10.00415f), EulerAngles = new Vector3(55f, 0f, 0f) });
                }
                settings.Maps.Add(new SongsOfConquest.Client.Menu.Main.MainMenuManager.FactionMap { FactionIndex = (int)FactionTypes.Neutral, MapName = "Wilds" });
                settings.Maps.Add(new SongsOfConquest.Client.Menu.Main.MainMenuManager.FactionMap { FactionIndex = (int)FactionTypes.Arleon, MapName = "Crossroads" });
            },
            ["SongsOfConquest.Client.Menu.Main.MainMenuSceneInstaller/_cameraSettings"] = settings => PlaceCamera(settings, 8f),
            ["SongsOfConquest.Client.Menu.TutorialInstaller/_tutorialManifest"] = manifest =>
            {
                // One simple tutorial of each type, as the game's manifest holds them.
                foreach (TutorialType type in Enum.GetValues(typeof(TutorialType)))
                {
                    var entry = Set(ScriptableObject.CreateInstance<TutorialEntry>(), ("_id", (ushort)type), ("_layout", TutorialLayout.Simple), ("_headerKey", "Tutorial/" + type + "/Header"), ("_simpleDescriptionKey", "Tutorial/" + type + "/Text"));
                    ((List<TutorialEntry>)SerializedFields.Of(manifest.GetType()).First(x => x.Name == "_objects").GetValue(manifest)).Add(entry);
                }
            },
            // The developers' armies that the battlegrounds menu offers: a vanguard of Arleon led by Ela.
            ["SongsOfConquest.Client.BattleOnly.BattleOnlyQuickPlayMenu/_developerArmies"] = armies => ((UnityEngine.UI.Extensions.DeveloperArmies)armies).Entries = new List<SongsOfConquest.Common.BattleOnly.BattleOnlyArmyDefinition>
            {
                new SongsOfConquest.Common.BattleOnly.BattleOnlyArmyDefinition { ArmyName = "Vanguard", Commander = new CommanderReference { Name = "Ela" }, Troops = { new TroopReference((int)FactionTypes.Arleon, 0, 10, default) } },
            },
            // The host-friend popup stands hidden in the battlegrounds menu until a hosted battle waits for its friend.
            ["SongsOfConquest.Client.BattleOnly.BattleOnlyQuickPlayMenu/_hostFriendPopup"] = popup => ((Component)popup).gameObject.SetActive(false),
            // The battle's special effects: the far-off fighting of a siege, a structure hit and one destroyed, and each battle spell's own.
            ["SongsOfConquest.Client.Battle.View.BattleViewInstaller/_specialEffectsManifest"] = manifest =>
                SpecialEffects(manifest, new[] { BattleSpecialEffectType.SiegeAmbience, BattleSpecialEffectType.StructureHit, BattleSpecialEffectType.StructureDestroyed }.Select(type => ((int)type, type.ToString())).Concat(new[] { (105, "BattleSpell5"), (110, "BattleSpell10") })),
            // The effect playground's effects: one for each spell, under the id its tier names.
            ["SongsOfConquest.Tools.Effects.TroopEffectPlaygroundSpellMenu/_manifest"] = manifest =>
                SpecialEffects(manifest, Enum.GetValues(typeof(SpellTypes)).Cast<SpellTypes>().Select(type => ((int)type, type.ToString()))),
            // The battle pointer's looks, each a blank texture of its name.
            ["SongsOfConquest.Client.Battle.View.BattleViewInstaller/_cursorSettings"] = settings =>
            {
                foreach (System.Reflection.FieldInfo look in settings.GetType().GetFields())
                {
                    look.SetValue(settings, new Texture2D(32, 32) { name = look.Name });
                }
            },
            // The battle camera looks down from 20 units above the battlefield's near edge at the middle of its view.
            ["SongsOfConquest.Client.Battle.View.BattleViewInstaller/_cameraSettings"] = settings =>
            {
                ((SongsOfConquest.Client.AbstractCameraController.Settings)settings).StartPosition = new Vector3(5f, 20f, 6.547005f);
                ((SongsOfConquest.Client.AbstractCameraController.Settings)settings).StartEulerAngles = new Vector3(60f, 0f, 0f);
            },
            ["SongsOfConquest.Client.Menu.CodexMenuInstaller/_adventureMapEntityManifest"] = manifest =>
            {
                // Two faction buildings of Arleon with one research each.
                foreach ((ushort id, string name, string researchName) in new[] { ((ushort)200, "Barracks", "Drill"), ((ushort)201, "Library", "Lore") })
                {
                    var building = new MapEntityBlueprint(id, "MapEntities/" + name + "/Name", MapEntityCategory.Building) { DescriptionKey = "MapEntities/" + name + "/Description" };
                    building.AddComponentBlueprint(new FactionComponent { Faction = (FactionDefinition)ProjectContext.Instance.Container.Resolve<IFactionLookup>().GetFaction((int)FactionTypes.Arleon) });
                    var research = new ResearchCategory { LocalizationKey = "Research/Category/Military", Stacks = { new ResearchStack { NameKey = "Research/" + researchName + "/Name", DescriptionKey = "Research/" + researchName + "/Description" } } };
                    building.AddComponentBlueprint(new ActionProviderComponent { ActionProviders = { new BuyResearchActionProvider { Categories = { research } } } });
                    ((MapEntityManifest)manifest).Add(building);
                }
            },
            ["SongsOfConquest.Client.Adventure.AdventureSceneInstaller/_npcDefinition"] = MapEntityPrefabs.Critters,
            ["SongsOfConquest.Client.AtmosphereNS.DayNightCycle/_settings"] = AtmosphereSettings,
            ["SongsOfConquest.Client.AtmosphereNS.RainWeatherEffect/_atmosphereSettings"] = AtmosphereSettings,
            ["SongsOfConquest.Client.AtmosphereNS.WindWeatherEffect/_atmosphereSettings"] = AtmosphereSettings,
            ["SongsOfConquest.Client.AtmosphereNS.ThunderWeatherEffect/_atmosphereSettings"] = AtmosphereSettings,
            ["SongsOfConquest.Tools.MapEntityPlaygroundMenu/_mapEntityManifest"] = manifest =>
            {
                // Two camps to preview, each with its view prefab and its ambience sound.
                foreach ((ushort id, string name) in new[] { ((ushort)300, "Camp"), ((ushort)301, "Bandit Camp") })
                {
                    var camp = new MapEntityBlueprint(id, "MapEntities/" + name + "/Name", MapEntityCategory.Camps);
                    camp.AddComponentBlueprint(new ViewComponent { _defaultPrefab = new GameObject(name + " View", false, null, UnityEngine.SceneManagement.SceneManager.AssetStore), AmbienceSoundKey = "Ambience_" + name.Replace(" ", "") });
                    ((MapEntityManifest)manifest).Add(camp);
                }
            },
            ["SongsOfConquest.Tools.Effects.TroopEffectPlaygroundSpellMenu/_spellManifest"] = manifest =>
            {
                // Every spell type the playground cycles through, each with one tier that plays the spell's effect.
                foreach (SpellTypes type in Enum.GetValues(typeof(SpellTypes)))
                {
                    ((SpellManifest)manifest).Add(new SpellDefinition((int)type, "Spells/" + type + "/Name") { Tiers = { new SpellTier { Target = SpellTargetType.EnemySingle, BattleSpecialEffect = (int)type } } });
                }
            },
        };

        // A special effects manifest's effects: a prefab of a centred effect for each id, named after its effect.
        private static void SpecialEffects(object manifest, IEnumerable<(int Id, string Name)> effects)
        {
            foreach ((int id, string name) in effects)
            {
                var prefab = new GameObject(name + "Effect", false, null, UnityEngine.SceneManagement.SceneManager.AssetStore);
                // A chain lightning strikes with a flash of light that fades, its bolt shown for a moment.
                if (name == nameof(SpellTypes.ChainLightning))
                {
                    prefab.AddComponent<LightningStrike>();
                }
                var entry = new SongsOfConquest.Client.View.Effects.SpecialEffectsManifest.Entry { Id = (ushort)id, Prefab = prefab.AddComponent<SongsOfConquest.Client.View.Effects.CenteredSingleSpellBehaviour>() };
                Get<List<SongsOfConquest.Client.View.Effects.SpecialEffectsManifest.Entry>>(manifest, "_entries").Add(entry);
            }
        }

        // The adventure's atmosphere asset: a dark blue night, an orange dusk and a bright day with the sun turning over them; rain, wind and thunder that emit.
        private static void AtmosphereSettings(object asset)
        {
            var settings = (Fennelia.AtmosphereNS.AtmosphereSettings)asset;
            foreach ((Fennelia.AtmosphereNS.AtmosphereSettings.Group group, Color sky, Color sun, float angle, float intensity) in new[]
            {
                (settings.night, new Color(0.1f, 0.12f, 0.3f), new Color(0.4f, 0.5f, 0.9f), -10f, 0.2f),
                (settings.dusk, new Color(0.8f, 0.45f, 0.3f), new Color(1f, 0.6f, 0.3f), 15f, 0.6f),
                (settings.day, new Color(0.75f, 0.85f, 1f), Color.white, 50f, 1f),
            })
            {
                group.ambientColorSky = sky;
                group.ambientColorEquator = Color.Lerp(sky, Color.white, 0.3f);
                group.ambientColorGround = sky * 0.5f;
                group.lightMapBackgroundColor = sky * 0.8f;
                group.sunColor = sun;
                group.sunRotation = new Unity.Mathematics.float2(angle, 30f);
                group.sunIntensity = intensity;
                group.sunShadowStrength = intensity;
            }
            settings.rain.maxEmissionPerTile = 4f;
            settings.rain.maxEmissionPerTileForSplashes = 1f;
            settings.rain.windContribution = 2f;
            settings.rain.minMaxLength = new Vector2(0.5f, 1.5f);
            settings.rain.minMaxSpeed = new Vector2(8f, 14f);
            settings.wind.maxEmissionPerTile = 0.5f;
            settings.thunder.lightThunder = new Fennelia.AtmosphereNS.AtmosphereSettings.ThunderSettings.ThunderEntry { amplitude = 0.2f, frequency = 10f, duration = 0.5f };
            settings.thunder.heavyThunder = new Fennelia.AtmosphereNS.AtmosphereSettings.ThunderSettings.ThunderEntry { amplitude = 0.6f, frequency = 20f, duration = 1f };
            settings.thunder.thunderDelay = 6f;
            settings.thunder.lightningDelay = 3f;
        }

        // The scene roots that the scene's data keeps inactive when the scene loads.
        public static readonly HashSet<GameObject> HiddenAtStart = new HashSet<GameObject>();

        // The parts of the game's prefabs and assets that the code finds without a field, by class name, wherever the class stands: added to each object of the class as it is made.
        public static readonly Dictionary<string, Action<UnityEngine.Object>> Prefabs = new Dictionary<string, Action<UnityEngine.Object>>
        {
            // An inventory panel (the trading menu's two, the artifact market's) holds a child slot of each kind.
            ["InventoryHUD"] = panel =>
            {
                foreach (InventorySlot slot in Enum.GetValues(typeof(InventorySlot)))
                {
                    var slotObject = new GameObject(slot.ToString(), typeof(RectTransform), typeof(UnityEngine.UI.Image));
                    slotObject.transform.SetParent(((Component)panel).transform);
                    var hudSlot = slotObject.AddComponent<SongsOfConquest.Client.Adventure.UI.InventoryHUDSlot>();
                    hudSlot.Slot = slot;
                    // The backpack has a cell for each of its 20 places.
                    if (slot == InventorySlot.Backpack)
                    {
                        Set(hudSlot, ("_cells", new Vector2Int(4, 5)));
                    }
                }
            },
            // The lobby's map picker is the installer's object, which the picker shows while it is open and hides once a map is picked or it is cancelled.
            // Its selection layer has no default: the picker focuses the picked map's entry.
            ["LobbyMapSettingsMenuInstaller"] = installer =>
            {
                var select = Get<SongsOfConquest.Client.Adventure.Menu.Lobby.LobbyMapSelectMenu.Settings>(installer, "_selectSettings");
                select.Container = ((Component)installer).gameObject.AddComponent<SongsOfConquest.Client.UI.UITransform>();
                select.SelectionLayer.DefaultSelectable = null;
                HiddenAtStart.Add(((Component)installer).gameObject);
            },
            // The lobby's player rows stand in a column, each row's buttons side by side; its start button below the rows, its map settings button above the rows' take-team buttons,
            // which the lobby menu focuses as it opens: with a gamepad the D-pad goes down from there to the rows and on to the start button.
            ["LobbyPlayerMenuInstaller"] = installer => Get<SongsOfConquest.Client.Adventure.Menu.Lobby.LobbyPlayerMenu.Settings>(installer, "_settings").ContentParent.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>(),
            ["LobbyPlayerEntry"] = entry =>
            {
                var buttons = new[] { "_nameButton", "_settingsButton", "_takeTeamButton", "_colorButton", "_factionButton", "_wielderButton", "_aiModeButton", "_partnershipButton" };
                for (int i = 0; i < buttons.Length; i++)
                {
                    Get<Component>(entry, buttons[i]).transform.localPosition = new Vector3(100f * i, 0f, 0f);
                }
            },
            ["LobbyMenuButtonsInstaller"] = installer => Get<SongsOfConquest.Client.Adventure.Menu.Lobby.LobbyMenuButtons.Settings>(installer, "_settings").StartGameButton.transform.localPosition = new Vector3(200f, -1000f, 0f),
            ["LobbyMapSettings"] = settings =>
            {
                var button = Get<SongsOfConquest.Client.UI.UIButton>(settings, "_changeMapSettingsButton");
                button.transform.localPosition = new Vector3(200f, 100f, 0f);
                Get<SongsOfConquest.Client.UI.UISelectionLayer>(UnityEngine.Object.FindObjectOfType<LobbyMenu>(true), "_selectionLayer").DefaultSelectable = button.GetSelectable();
            },
            // The claim menu's parts stand in its container, which the menu shows while it is open.
            ["ClaimMenuInstaller"] = installer => InContainer(Get<SongsOfConquest.Client.Adventure.ClaimMenu.Settings>(installer, "_settings"), "ContainerCanvasGroup", "UIBlocker"),
            // The client-disconnect menu's parts stand in its container, hidden while it is closed; its save-and-quit and quit buttons in the host's button container.
            ["ClientDisconnectMenuInstaller"] = installer =>
            {
                var settings = Get<SongsOfConquest.Client.Menu.ClientDisconnectMenu.Settings>(installer, "_settings");
                InContainer(settings, nameof(settings.ContainerCanvasGroup), nameof(settings.UIBlocker));
                settings.SaveAndQuitButton.transform.SetParent(settings.ButtonsContainer.transform);
                settings.QuitButton.transform.SetParent(settings.ButtonsContainer.transform);
            },
            // A client-disconnect row's kill and computer-player buttons stand in its button container, which the row hides for a team still played.
            ["ClientDisconnectMenuEntry"] = entry =>
            {
                foreach (string button in new[] { "_killTeamButton", "_setAIButton" })
                {
                    Get<Component>(entry, button).transform.SetParent(Get<Component>(entry, "_buttonContainer").transform);
                }
            },
            // The defence menu's buy and upgrade buttons are those of its troop panel, which shows the upgrade button while a defending stack can be upgraded.
            ["DefenceMenu"] = menu =>
            {
                var troops = Get<Component>(Get<Component>(menu, "_defencePanel"), "_defencePanelTroops");
                foreach (string button in new[] { "_purchaseTroopsButton", "_upgradeTroopsButton" })
                {
                    UnityEngine.Object.DestroyImmediate(Get<Component>(menu, button).gameObject);
                    Set(menu, (button, Get<Component>(troops, button)));
                }
            },
            // The trading menu's parts stand in its background's content, which the menu hides until it opens.
            ["TradingMenuInstaller"] = installer =>
            {
                var settings = Get<SongsOfConquest.Client.Adventure.UI.Trading.TradingMenu.Settings>(installer, "_settings");
                InBackground(settings, nameof(settings.background));
                // Each side's inventory trades with the other's.
                Set(settings.leftInventory, ("_otherInventory", settings.rightInventory));
                Set(settings.rightInventory, ("_otherInventory", settings.leftInventory));
            },
            // The menu system's menus and popups stand in their containers, hidden while they are closed; their blockers and their outer transforms beside them.
            ["SaveLoadGameMenuInstaller"] = installer => InContainer(Get<SaveLoadGameMenu.Settings>(installer, "Settings"), "ContainerTransform"),
            ["OptionsMenuInstaller"] = installer => InContainer(Get<SongsOfConquest.Client.Menu.Options.OptionsMenu.Settings>(installer, "settings"), "ContainerTransform"),
            ["CodexMenuInstaller"] = installer => InContainer(Get<CodexMenu.Settings>(installer, "_settings"), "WindowTransform", "UIBlocker"),
            ["PopupMenuInstaller"] = installer => InContainer(installer, "ContainerTransform", "TopContainer", "UIblockerTransform"),
            ["QuitToDesktopPopupInstaller"] = installer => InContainer(Get<SongsOfConquest.Client.Menu.Popup.QuitToDesktopPopup.Settings>(installer, "_settings"), "ContainerTransform", "MainTransform", "UIBlockerTransform"),
            ["BlockingSystemMessageMenuInstaller"] = installer => InContainer(Get<BlockingSystemMessageMenu.Settings>(installer, "_settings"), "ContainerCanvasGroup", "MainTransform", "UIBlocker"),
            ["HostDisconnectMenuInstaller"] = installer => InContainer(Get<HostDisconnectMenu.Settings>(installer, "_settings"), "ContainerCanvasGroup", "MainTransform", "UIBlocker"),
            ["DialogueMenuInstaller"] = installer => InContainer(Get<DialogueMenu.Settings>(installer, "_settings"), "Container"),
            ["BugReporterController"] = controller => InContainer(controller, "_menuContainer", "_topLevelContainer", "_background", "_blocker"),
            // The tutorial menu's parts stand in its container, hidden while it is closed; its simple popup beside it.
            ["TutorialMenu"] = menu => InContainer(menu, "_topContainer", "_simplePopup"),
            // The research menu's and the changelog's parts stand in their containers, hidden while they are closed, as their blockers (and the research menu's selected mark) beside them are.
            ["ResearchMenu"] = menu => ClosedInContainer(menu, "_container", "_uiBlocker", "_selectedImage"),
            ["ChangelogMenu"] = menu => ClosedInContainer(menu, "_container", "_uiblocker"),
            // The adventure's menus and popups, the lobby's rules, a campaign entry, the victory screen's stats and loot, and the speech bubble: their parts stand in the containers they hide
            // (the town's and the dwelling's troop purchase pages and the market's and trading menu's inventory panels in their menus' content).
            ["TownInteractionMenu"] = menu => InContainer(menu, "_topCanvasGroup"),
            ["DwellingInteractionMenu"] = menu => InContainer(menu, "_topCanvasGroup"),
            ["ArtifactMarketMenu"] = menu => InContainer(menu, "_topCanvasGroup"),
            ["PurchaseWielderMenu"] = menu => InContainer(menu, "_topCanvasGroup"),
            ["TroopManagementMenu"] = menu => InContainer(menu, "_topCanvasGroup"),
            ["CommanderLevelUpMenuInstaller"] = installer => InBackground(Get<object>(installer, "_settings"), "AdventureMenuBackground"),
            ["HostileJoinMenuInstaller"] = installer => InBackground(Get<object>(installer, "_settings"), "Background"),
            ["RandomEventMenuInstaller"] = installer => InContainer(Get<object>(installer, "_settings"), "TopGameObject"),
            ["WorldChoiceMenu"] = menu => InContainer(menu, "_container"),
            ["WorldConfirmMenu"] = menu => InContainer(menu, "_container"),
            ["WorldLorePanel"] = menu => InContainer(menu, "_container"),
            ["MapMessagePopup"] = menu => InContainer(menu, "_container"),
            ["CustomMessageMenu"] = menu => InContainer(menu, "_container"),
            ["PostBattleLootContainer"] = loot => InContainer(loot, "_mainContainer"),
            ["PostAdventureStatsMenuInstaller"] = installer => InContainer(Get<object>(installer, "_settings"), "Container"),
            ["SpeechbubbleInstaller"] = installer => InContainer(installer, "_transform"),
            ["LobbyMapSettingsMenu"] = menu => InContainer(menu, "_container", "_uiBlocker"),
            ["CampaignSelectMenuEntry"] = entry => InContainer(entry, "_mainTransform"),
            // The campaign map's mission panel shows a mission's record in its completed container, which it hides for a mission not won.
            ["CampaignMapSelectedInformationViewInstaller"] = installer =>
            {
                var settings = Get<CampaignMapSelectedInformationView.Settings>(installer, "_settings");
                settings.CompletedText.transform.SetParent(settings.CompletedContainer.transform);
            },
            // Each side's spell panel stands in its container, hidden for a side not played here; the spellbook, its blocker, the target instruction and the hotkey icon beside it.
            ["BattleHUDInstaller"] = installer =>
            {
                foreach (string side in new[] { "_attackerSpellsHUD", "_defenderSpellsHUD" })
                {
                    InContainer(Get<object>(installer, side), "Container", "SpellbookUIBlockerButton", "TargetInstruction", "SpellBook", "HotkeyInputIcon");
                }
            },
            // The lobby's player settings panel and its row dropdown are closed until a row opens them.
            ["LobbyPlayerSettingsMenu"] = menu => ((Component)menu).gameObject.SetActive(false),
            ["IconDropdown"] = menu => ((Component)menu).gameObject.SetActive(false),
            // The player menu's entries open its one resource popup, which the menu hides as it closes.
            ["AdventurePlayerMenu"] = menu =>
            {
                Component entry = Get<Component>(menu, "playerMenuEntryPrefab");
                UnityEngine.Object.DestroyImmediate(Get<Component>(entry, "_resourcePopup").gameObject);
                Set(entry, ("_resourcePopup", Get<Component>(menu, "_sendResourcePopup")));
            },
            // The army editor's troop slots take the drops of its one troop draft.
            ["ArmyCreatorArmyContainer"] = container =>
            {
                foreach (Component entry in Get<Component[]>(container, "_troopEntries"))
                {
                    UnityEngine.Object.Destroy(Get<Component>(entry, "_troopDraft").gameObject);
                    Set(entry, ("_troopDraft", Get<Component>(container, "_armyCreatorTroopDraft")));
                }
            },
            // A user menu's buttons and its blocker are hidden until the menu is shown; its button entry is a prefab, which only its copies stand for.
            ["PlatformUserMenu"] = menu =>
            {
                Get<Component>(menu, "userButtonEntry").gameObject.blankPrefab = true;
                Get<GameObject>(menu, "_container").SetActive(false);
                Get<Component>(menu, "_uiBlocker").gameObject.SetActive(false);
            },
            // The map entity mini-menu's action buttons: defence, hiring and razing or occupying.
            ["MiniMenuActions"] = actions =>
            {
                foreach (HUDActionType type in new[] { HUDActionType.ManageDefence, HUDActionType.PurchaseWielder, HUDActionType.ToggleRazeOccupy })
                {
                    var button = new GameObject(type + "Action", typeof(RectTransform), typeof(UnityEngine.UI.Button), typeof(SongsOfConquest.Client.Menu.Tooltip.StaticTooltipLocation));
                    button.transform.SetParent(((Component)actions).transform);
                    var action = Set(button.AddComponent<SongsOfConquest.Client.Adventure.UI.MiniMenuActionButton>(), ("_actionType", type), ("_selectable", button.GetComponent<UnityEngine.UI.Button>()));
                    Get<List<SongsOfConquest.Client.Adventure.UI.MiniMenuActionButton>>(actions, "_buttons").Add(action);
                }
            },
            // The effect playground's two troops, two units left and right of the middle, stand in their troop parents under their troops' menus; each is a target of effects.
            ["TroopEffectPlaygroundSpellMenu"] = menu =>
            {
                foreach ((string side, float x) in new[] { ("_left", -2f), ("_right", 2f) })
                {
                    Transform parent = Get<GameObject>(menu, side + "TroopParent").transform;
                    parent.SetParent(Get<Component>(menu, side + "Menu").transform);
                    var troop = new GameObject("Troop", typeof(SongsOfConquest.Tools.Effects.TroopEffectPlaygroundTarget)).transform;
                    troop.SetParent(parent);
                    troop.position = new Vector3(x, 0f, 0f);
                }
            },
            // A spellbook entry holds two cost places (an orb, its frame and the amount) and its art for each of three tiers.
            ["SpellbookSpellEntry"] = entry =>
            {
                for (int i = 0; i < 2; i++)
                {
                    foreach ((string list, Type part) in new[] { ("_costBackgrounds", typeof(UnityEngine.UI.Image)), ("_costFrames", typeof(UnityEngine.UI.Image)), ("_costTexts", typeof(SongsOfConquest.Client.UI.UITextMesh)) })
                    {
                        var place = new GameObject(list.TrimStart('_') + i, typeof(RectTransform));
                        place.transform.SetParent(((Component)entry).transform);
                        ((System.Collections.IList)Get<object>(entry, list)).Add(place.AddComponent(part));
                    }
                }
                foreach (string art in new[] { "_tierTicks", "_canCastMetalFrames", "_orderFrames", "_creationFrames", "_chaosFrames", "_arcanaFrames", "_destructionFrames", "_dualFrames" })
                {
                    Get<List<Sprite>>(entry, art).AddRange(new Sprite[3]);
                }
            },
            // A troop panel holds its nine slots.
            ["TroopHUD"] = panel =>
            {
                for (int i = 0; i < 9; i++)
                {
                    var slot = new GameObject("Slot" + i, typeof(RectTransform));
                    slot.transform.SetParent(((Component)panel).transform);
                    Get<List<SongsOfConquest.Client.Adventure.UI.TroopHUDEntry>>(panel, "_troops").Add(slot.AddComponent<SongsOfConquest.Client.Adventure.UI.TroopHUDEntry>());
                }
            },
            // The adventure map's ground is the surface that rays from the camera hit: one flat box under all its tiles.
            ["ObjectRaycasterBehavior"] = surface =>
            {
                var ground = new GameObject("Ground").transform;
                ground.SetParent(((Component)surface).transform);
                float size = SongsOfConquest.Client.Gamestate.AdventureSceneStandInInstaller.MapSize;
                ground.position = new Vector3(size / 2f - 0.5f, -0.05f, size / 2f - 0.5f);
                ground.localScale = new Vector3(size, 0.1f, size);
            },
            // The commander sheet's troop summary makes its entries from an entry prefab, an asset of its own.
            ["CommanderSheetTroopSummary"] = summary => Set(summary, ("_entryPrefab", new GameObject("SummaryEntryPrefab", false, null, UnityEngine.SceneManagement.SceneManager.AssetStore).AddComponent<SongsOfConquest.Client.Adventure.UI.CommanderSheetSummaryEntry>())),
            // The battle quickbar holds four spell slots.
            ["Quickbar"] = quickbar =>
            {
                for (int i = 0; i < 4; i++)
                {
                    var slot = new GameObject("Slot" + i, typeof(RectTransform));
                    slot.transform.SetParent(((Component)quickbar).transform);
                    Get<List<SongsOfConquest.Client.Adventure.UI.SpellbookQuickbarEntry>>(quickbar, "_entries").Add(slot.AddComponent<SongsOfConquest.Client.Adventure.UI.SpellbookQuickbarEntry>());
                }
            },
            // The spellbook's canvas scales with the screen; its quickbar holds four spell slots.
            ["SpellBook"] = book =>
            {
                ((Component)book).gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();
                for (int i = 0; i < 4; i++)
                {
                    var slot = new GameObject("QuickbarSlot" + i, typeof(RectTransform), typeof(TMPro.TextMeshProUGUI));
                    slot.transform.SetParent(((Component)book).transform);
                    Get<List<SongsOfConquest.Client.Adventure.UI.SpellbookQuickbarEntry>>(book, "_quickbar").Add(slot.AddComponent<SongsOfConquest.Client.Adventure.UI.SpellbookQuickbarEntry>());
                }
            },
            // The adventure HUD's parts stand under the containers that the HUD state handler fades.
            ["AdventureHUDInstaller"] = installer =>
            {
                var settings = Get<SongsOfConquest.Client.Adventure.UI.AdventureHUDStateHandler.Settings>(installer, "_settings");
                settings.WielderList.transform.SetParent(settings.WielderlistContainer.transform);
                Get<Component>(UnityEngine.Object.FindObjectOfType<SongsOfConquest.Client.Adventure.AdventureSceneInstaller>(true), "_gamepadHUDTooltip").transform.SetParent(settings.GamepadTooltipHUD.transform);
            },
            // The selected commander's portrait is the one that the wielder list holds.
            ["CommanderHUDInstaller"] = part =>
            {
                InHudContainer(part, "SelectionHUDContainer");
                var settings = Get<SongsOfConquest.Client.Adventure.UI.CommanderHUD.Settings>(part, "_settings");
                UnityEngine.Object.DestroyImmediate(settings.Portrait.gameObject);
                settings.Portrait = Get<SongsOfConquest.Client.Adventure.UI.CommanderHUDPortrait>(UnityEngine.Object.FindObjectOfType<SongsOfConquest.Client.Adventure.UI.WielderListHUD>(true), "_commanderHUDPortrait");
                // The portrait is its own selectable, so the gamepad's selection lands on it.
                UnityEngine.Object.DestroyImmediate(Get<Component>(settings.Portrait, "_selectable").gameObject);
                Set(settings.Portrait, ("_selectable", settings.Portrait.gameObject.AddComponent<UnityEngine.UI.Button>()));
            },
            // The minimap's markers stand in a container at its lower left corner, where the map's first tile shows.
            ["MinimapHUDInstaller"] = part =>
            {
                InHudContainer(part, "MiniMapContainer");
                Get<Transform>(part, "_objectContainer").localPosition = ((RectTransform)((Component)part).transform).rect.min;
            },
            ["EndTurnHUDInstaller"] = part => InHudContainer(part, "EndTurnContainer"),
            ["TeamQueueHUDBehaviour"] = part => InHudContainer(part, "TeamQueueContainer"),
            ["ObjectivesHUDInstaller"] = part => InHudContainer(part, "ObjectivesContainer"),
            ["TownListHUDInstaller"] = part => InHudContainer(part, "TownListContainer"),
            // A town list entry's container is the entry itself, hidden while the entry is pooled.
            ["TownListHUDEntryInstaller"] = installer =>
            {
                var settings = Get<SongsOfConquest.Client.Adventure.UI.TownListHUDEntry.Settings>(installer, "_settings");
                UnityEngine.Object.DestroyImmediate(settings.Container.gameObject);
                settings.Container = ((Component)installer).gameObject.AddComponent<SongsOfConquest.Client.UI.UITransform>();
            },
            ["NotificationHUDInstaller"] = part => InHudContainer(part, "NotificationHUDContainer"),
            ["KingdomInformationHUDInstaller"] = part => InHudContainer(part, "KingdomOverviewContainer"),
            ["OptionsButtonInstaller"] = part => InHudContainer(part, "OptionsButtonsContainer"),
            // The kingdom HUD's bug-report button carries the bug reporter button's installer, with the hold-to-submit of its gamepad hotkey.
            ["BugReporterButtonInstaller"] = installer =>
            {
                var button = ((Component)installer).GetComponent<SongsOfConquest.Client.UI.UIButton>();
                var hud = UnityEngine.Object.FindObjectOfType<SongsOfConquest.Client.Adventure.UI.KingdomInformationHUDInstaller>(true);
                var settings = Get<SongsOfConquest.Client.Adventure.UI.KingdomInformationHUD.Settings>(hud, "_hudSettings");
                UnityEngine.Object.DestroyImmediate(settings.BugReportButton.gameObject);
                settings.BugReportButton = button;
                button.name = "BugReportButton";
                button.transform.SetParent(hud.transform);
                new GameObject("HoldToSubmit").AddComponent<SongsOfConquest.Client.InputManagement.HoldToSubmit>().transform.SetParent(button.transform);
            },
            ["AIDebuggerButtonInstaller"] = part => InHudContainer(part, "UtilityButtons"),
            // The game log's window stays faded out until its handle is pointed at or the log is scrolled.
            ["GameLogHandleUI"] = part =>
            {
                InHudContainer(part, "UtilityButtons");
                Set(part, ("_highlightAlpha", 1f), ("_normalAlpha", 0f));
                Get<CanvasGroup>(part, "_logWindow").alpha = 0f;
            },
            // The gamepad crosshair fades in over a quarter of a second.
            ["GamepadCrosshair"] = part =>
            {
                InHudContainer(part, "GamepadCrosshair");
                Set(part, ("_appearAlpha", AnimationCurve.Linear(0f, 0f, 1f, 1f)), ("_appearTime", 0.25f));
            },
            // The campaign select page holds one entry per faction, in the factions' order (the first two here).
            ["CampaignSelectMenuInstaller"] = installer =>
            {
                foreach (string faction in new[] { nameof(FactionTypes.Neutral), nameof(FactionTypes.Arleon) })
                {
                    var entry = new GameObject(faction, typeof(RectTransform));
                    entry.transform.SetParent(((Component)installer).transform);
                    Get<CampaignSelectMenu.Settings>(installer, "_settings")._campaignEntries.Add(entry.AddComponent<CampaignSelectMenuEntry>());
                }
            },
            // A campaign map's path: a dot of the team's colour every 50 units.
            ["CampaignMapDottedLine"] = line =>
            {
                new GameObject("Gem", typeof(RectTransform)).AddComponent<SongsOfConquest.Client.MapEntities.TeamColorUINode>().transform.SetParent(Get<GameObject>(line, "_dotPrefab").transform);
                Set(line, ("_dotDensity", 50f));
            },
            // The credits scene's data: its teams in order, its scroll speed and its drag scale; the scrolled list fades with its own canvas group.
            ["CreditsInstaller"] = credits =>
            {
                Get<List<string>>(credits, "creditsOrder").AddRange(new[] { "Design", "Programming", "Art" });
                UnityEngine.Object.DestroyImmediate(Get<CanvasGroup>(credits, "scrollAreaCG").gameObject);
                Set(credits, ("topScrollSpeed", 50f), ("dragMulti", 50f), ("scrollAreaCG", Get<Transform>(credits, "ScrollArea").gameObject.AddComponent<CanvasGroup>()));
            },
            // The battlegrounds result's buttons and commanders stand in its canvas group, which the menu shows once the result is in; the victory's and the defeat's texts in their containers.
            ["BattleResultMenu"] = menu =>
            {
                foreach ((string container, string[] parts) in new[] { ("_battleOnlyCanvasGroup", new[] { "_battleOnlyQuickplayButton", "_battleOnlyMainMenuButton", "_attackerBattleOnlyCommander", "_defenderBattleOnlyCommander" }),
                    ("_victoryContainer", new[] { "_victoryText", "_victoryTextGlow", "_victoryBackgroundCanvasGroup" }), ("_defeatContainer", new[] { "_defeatText", "_defeatTextCanvasGroup" }) })
                {
                    foreach (string part in parts)
                    {
                        Get<Component>(menu, part).transform.SetParent(Get<Component>(menu, container).transform);
                    }
                }
            },
            // The save-army popup's dialog stands in its container, hidden until the popup opens; the army editor it saves from opens it with its save button.
            ["ArmyCreatorSaveArmyPopup"] = popup =>
            {
                var container = Get<GameObject>(popup, "_container");
                foreach (string part in new[] { "_selectedArmy", "_saveAndPlayButton", "_saveButton", "_nameField", "_closeButton", "_topCanvasGroup", "_tweeningTransform", "_uiBlocker" })
                {
                    Get<Component>(popup, part).transform.SetParent(container.transform);
                }
                container.SetActive(false);
                var armyContainer = Get<Component>(Get<Component>(popup, "_armyCreatorMenu"), "_armyContainer");
                SerializedFields.Of(armyContainer.GetType()).First(x => x.Name == "_saveArmyPopup").SetValue(armyContainer, popup);
            },
            // The scene transition's overlay stands hidden until a transition shows it.
            ["SceneTransitionHandler"] = handler => Get<GameObject>(handler, "_container").SetActive(false),
            // The main menu theme follows this key of the game's remote config.
            ["MainMenuThemeManager"] = manager => Set(manager, ("_winter2022ThemeConfigKey", "mainmenu.theme.winter2022")),
            // A battle structure shows its hits and its fall.
            ["BattleAttackableController"] = structure => Set(structure, ("_hitEffect", BattleSpecialEffectType.StructureHit), ("_destroyEffect", BattleSpecialEffectType.StructureDestroyed)),
            // A siege's ambience plays its far-off fighting every two to four seconds.
            ["BattleSiegeAmbienceManager"] = ambience =>
            {
                Get<List<BattleSpecialEffectType>>(ambience, "_effects").Add(BattleSpecialEffectType.SiegeAmbience);
                Set(ambience, ("_minEffectDelay", 2f), ("_maxEffectDelay", 4f));
            },
            // The grid asset draws a path's tiles as filled sprites with an outline around them.
            ["GridInstaller"] = installer =>
            {
                var path = Get<SongsOfConquest.Client.Grid.GridSettings>(installer, "_settings").path;
                path.sprite.enabled = true;
                path.sprite.type = SongsOfConquest.Client.Grid.GridSpriteType.Filled;
                path.range.enabled = true;
            },
            // The quick battle's hourglass turns itself over (by twice its angle) every second and a half.
            ["QuickBattleMenu"] = menu =>
            {
                var hourglass = Get<RectTransform>(menu, "_hourglass");
                UnityEngine.Object.DestroyImmediate(Get<Component>(menu, "_hourglassRotate").gameObject);
                Set(menu, ("_hourglassRotate", Set(hourglass.gameObject.AddComponent<RotateSpriteInterval>(), ("SpriteToRotate", hourglass), ("interval", 1.5f), ("angle", 90f))));
            },
            // The pre-battle menu is hidden until an attack shows it; its withdraw, quick battle and battle buttons stand in a row below its deployment image,
            // the ready button where the battle button stands.
            ["PreBattleMenu"] = menu =>
            {
                ((Component)menu).gameObject.SetActive(false);
                var buttons = new[] { "_cancelButton", "_quickButton", "_battleButton", "_readyButton" };
                for (int i = 0; i < buttons.Length; i++)
                {
                    Get<Component>(menu, buttons[i]).transform.localPosition = new Vector3(200f * Math.Min(i, 2) - 200f, -300f, 0f);
                }
            },
            // A commander's banners stand while its figure idles.
            ["WielderBannerController"] = banner => Get<SongsOfConquest.Client.View.Animation.SpriteAnimator>(banner, "_animatorToSyncWith").Animation = Set(ScriptableObject.CreateInstance<SongsOfConquest.Client.View.Animation.SpriteAnimation>(),
                ("_clips", new List<SongsOfConquest.Client.View.Animation.SpriteAnimationClip> { new SongsOfConquest.Client.View.Animation.SpriteAnimationClip { Name = "Idle" } })),
            // A path's end marker pulses; the loading screen's spinner turns half a round a second; the map cameras cull nothing.
            ["PathDestination"] = marker =>
            {
                var pulse = ((Component)marker).gameObject.AddComponent<ScalePulseSprite>();
                UnityEngine.Object.DestroyImmediate(Get<Transform>(pulse, "_spriteToPulse").gameObject);
                Set(pulse, ("_spriteToPulse", ((Component)marker).transform), ("_scale", 0.1f), ("_speed", 1f));
            },
            ["LoadingScreenInstaller"] = installer =>
            {
                GameObject spinner = Get<SongsOfConquest.Client.Menu.LoadingScreenMenu.Settings>(installer, "_settings").Spinningloader;
                var spin = spinner.AddComponent<RotateSprite>();
                UnityEngine.Object.DestroyImmediate(Get<Component>(spin, "SpriteToRotate").gameObject);
                Set(spin, ("SpriteToRotate", spinner.AddComponent<UnityEngine.UI.Image>()), ("speed", -180f));
            },
            ["CinemachineBrain"] = brain => ((Component)brain).gameObject.AddComponent<DisableCameraCulling>(),
            // The army creator's still backdrop camera stands a tile above its board's middle, and drifts a little toward the pointer.
            ["CameraMouseFollow"] = follow => ((Component)follow).transform.position = new Vector3(0f, 1f, 0f),
            // The battle scene's path installer draws a battle's paths (the scene being set up is the last loaded).
            ["LinePathInstaller"] = installer => Set(installer, ("_pathType", UnityEngine.SceneManagement.SceneManager.GetSceneAt(UnityEngine.SceneManagement.SceneManager.sceneCount - 1).name == "Battle" ? SongsOfConquest.Client.Path.LinePathInstaller.LinePathType.Battle : SongsOfConquest.Client.Path.LinePathInstaller.LinePathType.Adventure)),
            // The scene's debugger windows: each a context prefab with its window's installer; the region debugger's draws on the map and has none.
            ["SceneDebuggerWindowManagerInstaller"] = installer =>
            {
                // Prefab assets, which nothing injects but their copies.
                var prefabs = new GameObject("DebuggerWindowPrefabs") { blankPrefab = true };
                prefabs.SetActive(false);
                prefabs.transform.SetParent(((Component)installer).transform);
                foreach ((SceneDebuggerWindowType type, Type windowInstaller) in new[]
                {
                    (SceneDebuggerWindowType.AdventureAIDebuggerManager, typeof(AdventureAiDebuggerManagerInstaller)),
                    (SceneDebuggerWindowType.AdventureRegionDebugger, null),
                    (SceneDebuggerWindowType.AiLog, typeof(AiLogWindowInstaller)),
                    (SceneDebuggerWindowType.AdventureAiTeamInfoWindow, typeof(AiTeamInfoWindowInstaller)),
                    (SceneDebuggerWindowType.AdventureAiCommanderInfoWindow, typeof(AiCommanderInfoWindowInstaller)),
                    (SceneDebuggerWindowType.AdventureAiTownInfoWindow, typeof(AiTownInfoWindowInstaller)),
                    (SceneDebuggerWindowType.AdventureAiPerformanceInfoWindow, typeof(AiPerformanceInfoWindowInstaller)),
                    (SceneDebuggerWindowType.BattleAIDebuggerManager, typeof(BattleAiDebuggerManagerInstaller)),
                })
                {
                    var window = new GameObject(type.ToString(), typeof(RectTransform));
                    window.transform.SetParent(prefabs.transform);
                    if (windowInstaller != null)
                    {
                        window.AddComponent(windowInstaller);
                    }
                    Get<SceneDebuggerWindowManager.Settings>(installer, "_settings").Windows.Add(new SceneDebuggerWindowManager.Window { Type = type, Prefab = window.AddComponent<GameObjectContext>() });
                }
            },
            // The menus' blocker, and its image, stretch over the screen.
            ["PauseMenuUIBlockerInstaller"] = installer =>
            {
                var blocker = Get<PauseMenuUIBlocker.Settings>(installer, "_settings").Blocker;
                foreach (var rect in new[] { (RectTransform)blocker.transform, (RectTransform)Get<Component>(blocker, "_image").transform })
                {
                    rect.anchorMin = Vector2.zero;
                    rect.anchorMax = Vector2.one;
                    rect.sizeDelta = Vector2.zero;
                }
            },
            // The lobby's map type menu focuses its all-maps button as it opens.
            ["MapTypeMenu"] = menu => Get<SongsOfConquest.Client.UI.UISelectionLayer>(menu, "_selectionLayer").DefaultSelectable = Get<SongsOfConquest.Client.UI.UIButton>(menu, "_allMapsButton").GetSelectable(),
            // The main menu's buttons stand in a column, Campaign at the top.
            ["MainMenuInstaller"] = installer =>
            {
                var settings = ((SongsOfConquest.Client.Menu.Main.MainMenuInstaller)installer)._settings;
                var buttons = new[] { settings.CampaignButton, settings.SkirmishButton, settings.HotseatButton, settings.MultiplayerButton, settings.CodexButton,
                    settings.OptionsButton, settings.CreditsButton, settings.QuitButton, settings.MoreButton };
                for (int i = 0; i < buttons.Length; i++)
                {
                    buttons[i].transform.localPosition = new Vector3(0f, -60f * i, 0f);
                }
            },
            // A selection layer's default selectable stands in the canvas group that the layer makes interactable while it is on top. A scene's
            // root selection layer (the main menu's) is pushed as it wakes: with a gamepad it focuses the main menu's campaign button.
            ["UISelectionLayer"] = layer =>
            {
                InContainer(layer, "_canvasGroup");
                if (((Component)layer).transform.parent == null)
                {
                    Set(layer, ("_pushOnAwake", true), ("_defaultSelectable", UnityEngine.Object.FindObjectOfType<SongsOfConquest.Client.Menu.Main.MainMenuInstaller>(true)._settings.CampaignButton.GetSelectable()));
                }
            },
            // The pause menu's parts stand in its container, hidden while it is closed; its buttons in a column, Resume at the top.
            ["PauseMenuInstaller"] = installer =>
            {
                var settings = Get<_8_UILayer.ClientView.Menu.Paus.PauseMenu.Settings>(installer, "Settings");
                InContainer(settings, nameof(settings.ContainerTransform));
                var buttons = new[] { settings.ResumeButton, settings.OptionsButton, settings.SaveGameButton, settings.LoadGameButton, settings.TutorialsButton,
                    settings.GamepadControlsButton, settings.RestartButton, settings.QuitToMainMenuButton, settings.QuitToMapEditorButton, settings.QuitApplicationButton };
                for (int i = 0; i < buttons.Length; i++)
                {
                    buttons[i].transform.localPosition = new Vector3(0f, -60f * i, 0f);
                }
            },
            // A tooltip's side panels: each side's layout group stands on its parent; a panel fades and slides as a whole, its canvas group and rect its own.
            ["DetailsSidePanelManager"] = manager =>
            {
                foreach (string side in new[] { "LeftSide", "RightSide" })
                {
                    UnityEngine.Object.DestroyImmediate(Get<Component>(manager, "_layoutGroup" + side).gameObject);
                    Set(manager, ("_layoutGroup" + side, Get<RectTransform>(manager, "_sidePanel" + side + "Parent").gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>()));
                }
            },
            ["DetailsSidePanel"] = panel =>
            {
                UnityEngine.Object.DestroyImmediate(Get<Component>(panel, "_canvasGroup").gameObject);
                UnityEngine.Object.DestroyImmediate(Get<Component>(panel, "_rectTransform").gameObject);
                Set(panel, ("_canvasGroup", ((Component)panel).gameObject.AddComponent<CanvasGroup>()), ("_rectTransform", ((Component)panel).gameObject.AddComponent<RectTransform>()));
            },
            // The widget factory's layout prefabs carry their layout groups.
            ["MenuFactoryCollectionSettings"] = settings =>
            {
                ((SongsOfConquest.Client.Menu.Utils.MenuFactoryCollectionSettings)settings).HorizontalLayoutPrefab.gameObject.AddComponent<UnityEngine.UI.HorizontalLayoutGroup>();
                ((SongsOfConquest.Client.Menu.Utils.MenuFactoryCollectionSettings)settings).VerticalLayoutPrefab.gameObject.AddComponent<UnityEngine.UI.VerticalLayoutGroup>();
            },
        };

        private static void PlaceCamera(object settings, float mapCentre)
        {
            ((SongsOfConquest.Client.AbstractCameraController.Settings)settings).StartPosition = new Vector3(mapCentre, 20f, 10.00415f);
            ((SongsOfConquest.Client.AbstractCameraController.Settings)settings).StartEulerAngles = new Vector3(55f, 0f, 0f);
        }

        // A part of the adventure HUD, made at the scene's root, stands under its container in the HUD (a field of the HUD installer's settings).
        private static void InHudContainer(UnityEngine.Object part, string container)
        {
            var installer = UnityEngine.Object.FindObjectOfType<SongsOfConquest.Client.Adventure.UI.AdventureHUDInstaller>(true);
            var settings = Get<SongsOfConquest.Client.Adventure.UI.AdventureHUDStateHandler.Settings>(installer, "_settings");
            ((Component)part).transform.SetParent(((GameObject)settings.GetType().GetField(container).GetValue(settings)).transform);
        }

        // A menu's parts (the objects its settings or the menu itself hold) stand in the container that it shows and hides, but for those named beside it
        // and its selection layer, which registers itself as it wakes, before the menu pushes it.
        private static void InContainer(object menu, string container, params string[] besides) => InContainer(menu, Part(menu, container), besides);

        // A menu's parts stand in the content of its adventure menu background, which the background shows and hides.
        private static void InBackground(object menu, string background) => InContainer(menu, Part(Get<object>(menu, background), "_topCanvasGroup"));

        private static void InContainer(object menu, Transform parent, params string[] besides)
        {
            foreach (string field in SerializedFields.Of(menu.GetType()).Select(x => x.Name).Where(x => !besides.Contains(x) && !(Get<object>(menu, x) is SongsOfConquest.Client.UI.UISelectionLayer)))
            {
                Transform part = Part(menu, field);
                if (part != null && !parent.IsChildOf(part))
                {
                    part.SetParent(parent);
                }
            }
        }

        // A menu closed when the scene loads: its parts in its container, which is hidden, as the parts named beside it are.
        private static void ClosedInContainer(object menu, string container, params string[] besides)
        {
            InContainer(menu, container, besides);
            foreach (string part in besides.Append(container))
            {
                Part(menu, part).gameObject.SetActive(false);
            }
        }

        private static Transform Part(object menu, string field) => (Get<object>(menu, field) as GameObject)?.transform ?? (Get<object>(menu, field) as Component)?.transform;

        // An object's serialized field by name.
        private static T Get<T>(object target, string field) => (T)SerializedFields.Of(target.GetType()).First(x => x.Name == field).GetValue(target);

        // Sets an asset's serialized fields by name, as its data would.
        internal static T Set<T>(T target, params (string Field, object Value)[] values)
        {
            foreach ((string field, object value) in values)
            {
                SerializedFields.Of(target.GetType()).First(x => x.Name == field).SetValue(target, value);
            }
            return target;
        }
    }
}
