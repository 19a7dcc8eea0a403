using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SongsOfConquest.Common.Utilities;
using EnginePlayer;
using Calviren.Platform;
using Fennelia.Networking;
using Fennelia.Networking.Games;
using SongsOfConquest.Server.Adventure.Map.Provider;
using SongsOfConquest.Common.Map;
using RenderHeads.Media.AVProVideo;
using SongsOfConquest;
using SongsOfConquest.Client.Menu.Cutscenes;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Campaign;
using Cysharp.Threading.Tasks;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.SocialPlatforms;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Menu.Popup;
using SongsOfConquest.Client.Settings;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class MainMenuPagesTests
    {
        private static IMenuSystem Start(out Host host)
        {
            host = new Host();
            host.Frames(2);
            return ProjectContext.Instance.Container.Resolve<IMenuSystemManager>().Main;
        }

        [Fact]
        public void OptionsToggleIsKeptInTheClientSettings()
        {
            Start(out Host host);
            bool before = ProjectContext.Instance.Container.Resolve<IClientSettings>().EnableCloseupCamera;

            host.Click("MainMenuInstaller/OptionsButton");
            host.Frames(1);
            host.Click("ContentParent/TogglePrefab(Clone)EnableCloseupCamera/_toggle");

            Assert.Equal(!before, ProjectContext.Instance.Container.Resolve<IClientSettings>().EnableCloseupCamera);
        }

        [Fact]
        public void EveryOptionsPageOpensFromTheMainMenuAndTheControlsPageKeepsTheGamepadSetting()
        {
            Start(out Host host);
            host.Click("MainMenuInstaller/OptionsButton");
            host.Frames(1);

            foreach (string page in new[] { "Gameplay", "Video", "Audio", "Controls", "LevelEditor", "Other", "BlockedPlayers", "Trailer", "Tutorials" })
            {
                Assert.True(host.Click("OptionsMenuInstaller/TabParent/CleanButton(Clone)" + page + "/_button"), page);
                Assert.True(host.Find("OptionsMenuInstaller/ContentParent").transform.childCount > 0, page);
            }

            host.Click("OptionsMenuInstaller/TabParent/CleanButton(Clone)Other/_button");
            Assert.Contains("_text \"Analytics/OptOutButton\"", host.Dump());
            host.Click("OptionsMenuInstaller/TabParent/CleanButton(Clone)Controls/_button");
            bool before = ProjectContext.Instance.Container.Resolve<IClientSettings>().Gamepad.EnableGamepad;
            host.Click("OptionsMenuInstaller/ContentParent/TogglePrefab(Clone)Enable/_toggle");
            Assert.Equal(!before, ProjectContext.Instance.Container.Resolve<IClientSettings>().Gamepad.EnableGamepad);
        }

        [Fact]
        public void CodexListsTheGameDataAndDrawsTheSelectedEntry()
        {
            Start(out Host host);
            host.Execute("show-codex");
            host.Frames(30);
            Transform tabs = host.Find("CodexMenuInstaller/CategoryTabParent").transform;

            // Every provider, in the installer's order: tutorials, wielders, units, skills, artifacts, spells, buildings, research.
            string[] entries = { "Tutorial/researchPanel/Header", "Wielders/Rowan", "Arleon/Archer/Name", "Skills/Command/Name", "Artifacts/Circlet", "Spells/Frost", "MapEntities/Library/Name", "Research/Lore/Name" };
            Assert.Equal(entries.Length, tabs.childCount);
            foreach ((string entry, int tab) in entries.Select((x, i) => (x, i)))
            {
                tabs.GetChild(tab).Find("_button/_button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                host.Frames(1);
                Transform content = host.Find("CodexMenuInstaller/ContentParent").transform;
                Transform sections = host.Find("CodexMenuInstaller/CategorySectionParent").transform;
                Transform sectionEntries = sections.GetChild(sections.childCount - 1).Find("_buttonParent");
                Transform entryButton = sectionEntries.GetChild(sectionEntries.childCount - 1);
                Transform shown = content.GetChild(0);

                entryButton.Find("_button/_button").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                host.Frames(1);
                Assert.Equal(1, content.childCount);
                Assert.NotSame(shown, content.GetChild(0));
                Assert.Contains(entry, string.Join("|", content.GetChild(0).GetComponentsInChildren<TMPro.TMP_Text>(true).Select(x => x.text)));
            }
        }

        [Fact]
        public void CodexOpensFromItsButtonAndFromTheConsole()
        {
            Start(out Host host);
            Assert.Null(host.Find("CodexMenuInstaller/WindowTransform"));

            host.Click("MainMenuInstaller/CodexButton");
            host.Frames(1);
            Assert.NotNull(host.Find("CodexMenuInstaller/WindowTransform"));

            Start(out host);
            host.Execute("show-codex");
            host.Frames(1);
            Assert.NotNull(host.Find("CodexMenuInstaller/WindowTransform"));
        }

        [Fact]
        public void EveryTutorialOpensFromTheOptionsTutorialsPageAndItsOkButtonClosesIt()
        {
            Start(out Host host);
            host.Execute("click MainMenuInstaller/OptionsButton");
            host.Execute("click OptionsMenuInstaller/TabParent/CleanButton(Clone)Tutorials/_button");

            foreach (TutorialType type in Enum.GetValues(typeof(TutorialType)))
            {
                Assert.Equal("", host.Execute("click ButtonPrefab(Clone)Tutorial " + type));
                Assert.Contains("_text \"Tutorial/" + type + "/Text\"", host.Dump());
                host.Execute("click _simplePopup/_okButton");
                Assert.DoesNotContain("Tutorial/" + type + "/Text", host.Dump());
            }
        }

        [Fact]
        public void CampaignButtonOpensTheCampaignSelectPage()
        {
            try
            {
                Start(out Host host);
                host.Click("MainMenuInstaller/CampaignButton");
                host.Frames(3);

                Assert.Contains("TitleText \"Campaign/CampaignSelect/Header\"", host.Dump());
            }
            finally
            {
                MainMenuSceneUtility.SetMainMenuSceneType(MainMenuSceneType.Title, null);
                SceneLoader.IsInitialScene = true;
            }
        }

        [Fact]
        public void CampaignSelectListsTheCampaignsAndPickingOneWithoutAnIntroOpensItsMap()
        {
            Start(out Host host);
            host.Execute("click MainMenuInstaller/CampaignButton");
            host.Frames(3);
            string page = host.Dump();
            Assert.Contains("_campaignNameText \"Campaign/Neutral/Title\"", page);
            Assert.Contains("_campaignNameText \"Campaign/Arleon/Title\"", page);

            host.Execute("click Arleon/_startCampaignButton/_button");
            host.Frames(3);

            Assert.Contains("StartGameButton", host.Dump());
            Assert.NotNull(host.Find("CampaignMapSelectedInformationViewInstaller"));
        }

        [Fact]
        public void ACampaignWithAnIntroPlaysItsVideoAndThenReturnsToTheCampaignSelect()
        {
            Start(out Host host);
            host.Execute("click MainMenuInstaller/CampaignButton");
            host.Frames(3);
            host.Execute("click Neutral/_startCampaignButton/_button");
            host.Frames(3);
            Assert.Contains("_avProMediaPlayerPrefab(Clone)", host.Dump());

            host.Frames(60 * 6);

            Assert.Null(host.Find("CutsceneSceneInstaller"));
            Assert.Contains("TitleText \"Campaign/CampaignSelect/Header\"", host.Dump());
        }

        [Fact]
        public void TheDebugMapsProfileOffersTheCustomCampaignsWhoseButtonStartsOne()
        {
            Start(out Host host);
            host.Execute("set-content-profile DebugMaps");
            try
            {
                host.Execute("click MainMenuInstaller/CampaignButton");
                host.Frames(3);
                host.Execute("click CustomCampaignEntry/_startCampaignButton/_button");
                host.Frames(3);
                Assert.Contains("_titleText \"Campaign/Custom1/Title\"", host.Dump());

                host.Execute("click EntryPrefab(Clone)/_button");
                host.Frames(3);

                Assert.NotNull(host.Find("CampaignMapSelectedInformationViewInstaller"));
            }
            finally
            {
                host.Execute("set-content-profile Playtest");
            }
        }

        [Fact]
        public void CreditsScrollUpOverTheFrames()
        {
            try
            {
                Start(out Host host);
                host.Click("MainMenuInstaller/CreditsButton");
                host.Frames(5);
                Transform scrollArea = host.Find("CreditsInstaller/ScrollArea").transform;
                float start = scrollArea.localPosition.y;

                host.Frames(60 * 5);

                Assert.True(scrollArea.localPosition.y > start);
            }
            finally
            {
                // The chosen main-menu page outlives the scene, as in the game; the next start begins at the title again.
                MainMenuSceneUtility.SetMainMenuSceneType(MainMenuSceneType.Title, null);
                SceneLoader.IsInitialScene = true;
            }
        }

        [Fact]
        public void CreditsOpenedWithTheCreditsButtonLeaveForTheMainMenu()
        {
            try
            {
                Start(out Host host);
                host.Click("MainMenuInstaller/CreditsButton");
                host.Frames(5);

                host.Click("CreditsInstaller/backButton/_button");
                host.Frames(5);

                Assert.Null(host.Find("CreditsInstaller"));
                Assert.NotNull(host.Find("MainMenuInstaller/CreditsButton"));
            }
            finally
            {
                MainMenuSceneUtility.SetMainMenuSceneType(MainMenuSceneType.Title, null);
                SceneLoader.IsInitialScene = true;
            }
        }

        [Fact]
        public void ChangelogPageTurnsIntoRichText()
        {
            UnityWebRequest.Handler = url => "<html>***<h2 style=\"white-space:pre-wrap;\">Changelog 1.2</h2><ul data-rte-list=\"default\"><li>Faster <strong>maps</strong></li></ul>***</html>";
            try
            {
                Start(out Host host);
                host.Frames(2);

                Assert.Contains("\"<hl>Changelog 1.2</hl><br>• <indent=3%>Faster <b>maps</b><indent=0><br><br><br>\"", host.Dump());
            }
            finally
            {
                UnityWebRequest.Handler = null;
            }
        }

        [Fact]
        public void MainMenuShowsThePlatformLoginAndTheThemeThatTheConfigNames()
        {
            Start(out Host host);
            string page = host.Dump();
            Assert.Contains("_mainSocialPlatformText \"Common/SocialPlatform/LoggedInto({ platformName = Common/SocialPlatform/", page);
            Assert.Contains("_classicThemeAnimation", page);
            Assert.DoesNotContain("_winter2022ThemeAnimation", page);

            host.Execute("set-gameconfig mainmenu.theme.winter2022 true");
            try
            {
                host.Execute("click MainMenuInstaller/CreditsButton");
                host.Frames(5);
                host.Execute("click CreditsInstaller/backButton/_button");
                host.Frames(5);

                page = host.Dump();
                Assert.Contains("_winter2022ThemeAnimation", page);
                Assert.DoesNotContain("_classicThemeAnimation", page);
            }
            finally
            {
                host.Execute("set-gameconfig mainmenu.theme.winter2022 false");
            }
        }

        [Fact]
        public void TheMapOfTheWeekThatTheConfigNamesShowsAndAsksToSignInToDownloadIt()
        {
            Start(out Host host);
            int week = System.Globalization.ISOWeek.GetWeekOfYear(DateTime.Now);
            PlayerLines.Run(host, "set-gameconfig modding.mapOfTheWeek.visible true", "set-gameconfig modding.mapOfTheWeek.minCompletedGames 0", "set-gameconfig modding.mapOfTheWeek." + week + " 1001", "frames 2");
            Assert.Contains("_name \"Frozen Isles\"", host.Dump());
            Assert.Contains("_authorName \"Mapmaker\"", host.Dump());

            host.Execute("click MapOfTheWeek/_fakeButton");
            host.Frames(2);

            Assert.Contains("_title \"Modding/AuthenticationWarning/Header\"", host.Dump());
        }

        [Fact]
        public void TheMoreFoldoutOpensTheBattlegrounds()
        {
            Start(out Host host);
            Assert.Null(host.Find("BattlegroundsButton"));

            host.Execute("click MainMenuInstaller/MoreButton");
            host.Frames(10);
            host.Execute("click MainMenuFoldoutPrefab(Clone)/BattlegroundsButton");
            host.Frames(5);

            Assert.Contains("ArmyCreatorSaveArmyPopup", host.Dump());
        }

        [Fact]
        public void AnExceptionInAFrameShowsTheExceptionPopup()
        {
            IMenuSystem menuSystem = Start(out Host host);
            host.Execute("throw-exception");
            host.Frames(2);

            Assert.True(menuSystem.IsOpen<IPopupMenu>());
            Assert.Contains("Debug/ExceptionDetector/Header", host.Dump());
        }

        [Fact]
        public void PlayerReportNeedsAReasonAndIsNeverSent()
        {
            Start(out Host host);
            DiContainer scene = host.Find("SceneContext").GetComponent<SceneContext>().Container;
            var popup = MakeFromPrefab<ReportPlayerPopup>(scene);
            var sent = new List<string>();
            UnityWebRequest.Handler = url => { sent.Add(url); return ""; };
            try
            {
                popup.Show(new NativeUserID("42")).Forget();
                host.Frames(1);
                UIButton confirm = popup.transform.Find("_confirmButton").GetComponent<UIButton>();
                Assert.False(confirm.Interactable);

                popup.transform.Find("_reasonInputText").GetComponent<UITextMeshInputField>().InputFieldValue = "Leaves every game";
                popup.transform.Find("_reasonDropdown").GetComponent<UITextMeshDropdown>().DropdownValue = 5;
                Assert.True(confirm.Interactable);

                // Offline: the popup stays open and nothing is sent.
                host.Click("ReportPlayerPopup(Clone)/_confirmButton");
                Assert.True(popup.gameObject.activeSelf);

                // Online: the settings stay encrypted, so the report is refused before any request.
                ((ConnectivityManager)ProjectContext.Instance.Container.Resolve<IConnectivityManager>()).Status = NetworkConnectivityStatus.Available;
                host.Click("ReportPlayerPopup(Clone)/_confirmButton");
                host.Frames(2);
                Assert.False(popup.gameObject.activeSelf);
                Assert.Empty(sent);
            }
            finally
            {
                UnityWebRequest.Handler = null;
            }
        }

        [Fact]
        public void PlayerContextMenuMutesThePlayer()
        {
            Start(out Host host);
            DiContainer scene = host.Find("SceneContext").GetComponent<SceneContext>().Container.CreateSubContainer();
            scene.BindInstance(MakeFromPrefab<ReportPlayerPopup>(scene));
            var menu = MakeFromPrefab<PlatformUserMenu>(scene);
            var player = new NativeUserID("42");

            menu.Show(Vector3.zero, player, null);
            host.Frames(1);
            Assert.Contains("_buttonLabel \"Common/PlatformUserMenu/Report\"", host.Dump());
            host.Click("PlatformUserMenu(Clone)/_container/userButtonEntry(Clone)/_button");

            Assert.True(ProjectContext.Instance.Container.Resolve<IUserRelationshipManager>().IsMutedLocally(player));
        }

        [Fact]
        public void GamepadControlsHelpOpensFromTheMenuSystem()
        {
            IMenuSystem menuSystem = Start(out Host host);
            Assert.Null(host.Find("GamepadMenuInstaller/_gamepadControlsMenu"));

            menuSystem.ShowGamepadControls();
            host.Frames(1);

            Assert.NotNull(host.Find("GamepadMenuInstaller/_gamepadControlsMenu"));
        }

        [Fact]
        public void LoadGameMenuOpensFromTheMenuSystemAndClosesWithItsButton()
        {
            IMenuSystem menuSystem = Start(out Host host);

            menuSystem.ShowLoadGame();
            host.Frames(1);
            Assert.True(menuSystem.IsOpen<ISaveLoadGameMenu>());
            Assert.Contains("TitleText \"SaveLoad/LoadTitle\"", host.Dump());

            host.Click("SaveLoadGameMenuInstaller/CloseButton");
            Assert.False(menuSystem.IsOpen<ISaveLoadGameMenu>());
        }

        [Fact]
        public void CutscenePlaysTheIntroVideoAndTheTextsThenReturnsToTheCampaign()
        {
            try
            {
                Start(out Host host);
                var campaign = new CampaignDefinition("Arleon", FactionTypes.Arleon, CampaignType.Overworld);
                campaign.Maps.Add(new CampaignMapDefinition("first") { IntroVideo = "intro.mp4" });
                var cutscene = new SimpleCutscene { entries = new[] { new SimpleCutsceneEntry { showText = "Cutscene/Line", delay = 10f }, new SimpleCutsceneEntry { hideText = true } } };
                ProjectContext.Instance.Container.Resolve<SongsOfConquest.Client.ISceneLoader>().Load(SceneType.Cutscene, SceneLoaderOptions.NoLoadingScreen, container =>
                {
                    container.BindInstance(new CutscenePlayer.CampaignCutsceneData(campaign, new CampaignState { Identifier = "Arleon" }, true, false, "first"));
                    container.BindInstance(cutscene);
                });
                host.Frames(3);
                Assert.Equal("Cutscenes/intro.mp4", host.Find("CutsceneSceneInstaller/_avProMediaPlayerPrefab(Clone)").GetComponent<MediaPlayer>().MediaPath);
                Assert.Contains("\"Cutscene/Line\"", host.Dump());

                host.Frames(60 * 5);
                Assert.Contains("TitleText \"Campaign/CampaignSelect/Header\"", host.Dump());
            }
            finally
            {
                MainMenuSceneUtility.SetMainMenuSceneType(MainMenuSceneType.Title, null);
                SceneLoader.IsInitialScene = true;
            }
        }

        [Fact]
        public void CampaignMapPanelStartsTheMissionAsALocalGame()
        {
            Start(out Host host);
            var map = new CampaignMapDefinition("first") { DisplayName = "First", WielderIdentifier = "Nobody" };
            var mapData = new MapProviderData { name = "first-map", path = "first.map" };
            map.Paths.Maps[default(CampaignDifficulty)] = mapData;
            var format = new MapFormat();
            ProjectContext.Instance.Container.Resolve<AdventureMapProvider>().Add(mapData, format.Metadata, format);
            var campaign = new CampaignDefinition("Arleon", FactionTypes.Arleon, CampaignType.Overworld);
            campaign.Maps.Add(map);
            // The start's factions (neutral and Arleon) are the campaign's.
            var state = new CampaignState { Identifier = "Arleon", Levels = { new CampaignLevelState { Identifier = "first" } } };
            ProjectContext.Instance.Container.Resolve<SongsOfConquest.Client.ISceneLoader>().Load(SceneType.CampaignMapSelect, SceneLoaderOptions.NoLoadingScreen, container =>
            {
                container.BindInstance<ICampaignDefinition>(campaign);
                container.BindInstance(state);
            });
            host.Frames(2);
            DiContainer scene = host.Find("SceneContext").GetComponent<SceneContext>().Container;

            // The map nodes of the campaign map are scene data; the panel is shown as a node would show it.
            scene.Resolve<ICampaignMapSelectedInformationView>().Show(map, new MapFormat(), "first.map");
            host.Frames(1);
            Assert.Contains("MissionCounterText \"Campaign/MapSelect/InformationView/MissionCounter(First)\"", host.Dump());
            host.Click("StartGameButton");
            host.Frames(5);

            IGame game = ProjectContext.Instance.Container.Resolve<ILavaNetManager>().currentGame;
            Assert.NotNull(game);
            Assert.Contains(game.client.ClientID, game.server.Teams.Get(0).Clients);
            Assert.NotEmpty(game.server.Context.GetInstance<SongsOfConquest.Server.Gamestate.IServerAdventureFacade>().Teams.All);
        }

        [Fact]
        public void CreditsFollowADragAndTheBackButtonReturnsToTheMainMenu()
        {
            try
            {
                Start(out Host host);
                // As at the end of a campaign: the main menu is loaded with the credits page.
                ProjectContext.Instance.Container.Resolve<SongsOfConquest.Client.ISceneLoader>().Load(MainMenuSceneType.Credits, SceneLoaderOptions.NoLoadingScreen);
                host.Frames(5);
                GameObject credits = host.Find("CreditsInstaller");
                // The drag's scale is scene data; the blank scene leaves it at zero.
                typeof(CreditsInstaller).GetField("dragMulti", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(credits.GetComponent<CreditsInstaller>(), 50f);
                host.Frames(60 * 4);
                Transform scrollArea = host.Find("CreditsInstaller/ScrollArea").transform;

                ExecuteEvents.Execute(credits, new PointerEventData(EventSystem.current), ExecuteEvents.beginDragHandler);
                float start = scrollArea.localPosition.y;
                ExecuteEvents.Execute(credits, new PointerEventData(EventSystem.current) { delta = new Vector2(0f, 3f) }, ExecuteEvents.dragHandler);
                Assert.Equal(start + 50f, scrollArea.localPosition.y, 3);
                host.Frames(10);
                Assert.Equal(start + 50f, scrollArea.localPosition.y, 3);
                ExecuteEvents.Execute(credits, new PointerEventData(EventSystem.current), ExecuteEvents.endDragHandler);

                host.Click("CreditsInstaller/backButton/_button");
                host.Frames(3);
                Assert.Null(host.Find("CreditsInstaller"));
                Assert.NotNull(host.Find("MainMenuInstaller/CreditsButton"));
            }
            finally
            {
                MainMenuSceneUtility.SetMainMenuSceneType(MainMenuSceneType.Title, null);
                SceneLoader.IsInitialScene = true;
            }
        }

        [Fact]
        public void GamepadDisconnectShowsTheBlockingPopupUntilAGamepadIsBack()
        {
            Start(out Host host);
            var input = (SongsOfConquest.Client.InputManagement.InputManager)ProjectContext.Instance.Container.Resolve<SongsOfConquest.Client.InputManagement.IInputManager>();
            var blocking = host.Find("SceneContext").GetComponent<SceneContext>().Container.Resolve<IBlockingSystemMessageMenu>();
            UnityEngine.InputSystem.Gamepad pad = UnityEngine.InputSystem.InputSystem.AddDevice<UnityEngine.InputSystem.Gamepad>();
            try
            {
                input.TriggerAction(SongsOfConquest.Client.InputManagement.InputActions.Gamepad.CursorConfirm);
                host.Frames(2);
                Assert.False(blocking.IsOpen);

                UnityEngine.InputSystem.InputSystem.RemoveDevice(pad);
                host.Frames(2);
                Assert.True(blocking.IsOpen);
                Assert.Contains("Common/GamepadDisconnectMenu/Title.Gamepad", host.Dump());

                pad = UnityEngine.InputSystem.InputSystem.AddDevice<UnityEngine.InputSystem.Gamepad>();
                host.Frames(2);
                Assert.False(blocking.IsOpen);
            }
            finally
            {
                UnityEngine.InputSystem.InputSystem.RemoveDevice(pad);
            }
        }

        [Fact]
        public void LobbyModsButtonOpensTheAdventureMenuPageThatReturnsToTheMainMenu()
        {
            try
            {
                Start(out Host host);
                host.Click("MainMenuInstaller/SkirmishButton/_button");
                host.Frames(30);

                Assert.True(host.Click("ModsIoButton/_button/_button"));
                host.Frames(5);

                Assert.Null(host.Find("LobbyNavigation"));
                SceneContext page = UnityEngine.SceneManagement.SceneManager.GetSceneByName("MainMenuContentScene").GetRootGameObjects().Select(x => x.GetComponent<SceneContext>()).First(x => x != null);
                Assert.Equal(MainMenuSceneType.MainMenu, page.Container.Resolve<ReturnScene>().Scene);
            }
            finally
            {
                MainMenuSceneUtility.SetMainMenuSceneType(MainMenuSceneType.Title, null);
                SceneLoader.IsInitialScene = true;
            }
        }

        // Made from a prefab as a scene would hold it: injected first, then woken.
        private static T MakeFromPrefab<T>(DiContainer container) where T : Component
        {
            var prefab = new GameObject(typeof(T).Name);
            prefab.SetActive(false);
            prefab.AddComponent<T>();
            T made = container.InstantiatePrefabForComponent<T>(prefab, null);
            made.gameObject.SetActive(true);
            return made;
        }
    }
}
