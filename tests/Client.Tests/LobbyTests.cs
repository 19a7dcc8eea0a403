using EnginePlayer;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using System.Linq;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class LobbyTests
    {
        // The main menu's skirmish button makes a local game and opens its lobby.
        private static Host OpenLobby(out IGame game, System.Action before = null)
        {
            Host host = new Host();
            host.Frames(2);
            before?.Invoke();
            host.Click("MainMenuInstaller/SkirmishButton/_button");
            host.Frames(30);
            game = ProjectContext.Instance.Container.Resolve<ILavaNetManager>().currentGame;
            return host;
        }

        [Fact]
        public void MainMenuOpensTheLobbyOnTheMapTypePage()
        {
            Host host = OpenLobby(out IGame game);

            Assert.NotNull(host.Find("LobbyNavigation"));
            Assert.Equal(LobbyStateType.New, game.client.Context.GetInstance<IClientLobbyFacade>().StateType);
            Assert.Equal("Lobby/MapTypeMenu/Title", host.Find("MainMenuSceneInstaller/TitleText").GetComponent<UITextMesh>().Text);
            Assert.Equal("Common/BackToMainMenu", host.Find("LobbyNavigation/_commonBackButton/_text").GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void HostChangesMatchRulesOnlyWhenApplied()
        {
            Host host = OpenLobby(out IGame game);
            IClientLobbyFacade lobby = game.client.Context.GetInstance<IClientLobbyFacade>();

            host.Click("LobbyMapSettings/_changeMapSettingsButton/_button");
            host.Click("_lobbyMapSettingsMenu/_contentContainer/TogglePrefab(Clone)DisableRandomEvents/_toggle");
            host.Click("_lobbyMapSettingsMenu/_cancelButton/_button");
            Assert.False(lobby.MapSettings.DisableRandomEvents);

            host.Click("LobbyMapSettings/_changeMapSettingsButton/_button");
            host.Click("_lobbyMapSettingsMenu/_contentContainer/TogglePrefab(Clone)DisableRandomEvents/_toggle");
            host.Click("_lobbyMapSettingsMenu/_applyButton/_button");
            Assert.True(lobby.MapSettings.DisableRandomEvents);
        }

        private static MapProviderData AddMap(string name, int players, int size, MapProviderType type = MapProviderType.Internal)
        {
            var data = new MapProviderData { name = name, path = name + ".map", type = type };
            var metadata = new MapFormat.AdventureMapMetadata { Name = name, Layouts = new[] { new MapFormat.AdventureMapMetadata.Layout { isOfficial = true } }, Size = new UnityEngine.Vector2Int(size, size), WinConditions = new[] { AdventureWinCondition.LastTeamStanding }, MapTags = new[] { MapTag.Duel } };
            for (int i = 0; i < players; i++)
            {
                metadata.Teams.Add(new MapFormat.AdventureMapMetadata.TeamSlot());
            }
            ProjectContext.Instance.Container.Resolve<AdventureMapProvider>().Add(data, metadata, new MapFormat(size, size) { Metadata = metadata });
            return data;
        }

        [Fact]
        public void AllMapsPickerFiltersByPlayersAndSetsTheChosenMap()
        {
            MapProviderData duel = null;
            Host host = OpenLobby(out IGame game, () =>
            {
                duel = AddMap("duel", 2, 40);
                AddMap("big", 4, 150);
            });

            host.Click("LobbyNavigation/_mapTypeMenu/_allMapsButton/_button");
            UnityEngine.Transform options = host.Find("Filters/_playersDropdown/_optionContainer").transform;
            options.Cast<UnityEngine.Transform>().Single(x => x.Find("_text").GetComponent<TMPro.TMP_Text>().text == "4").Find("_toggle").GetComponent<UnityEngine.UI.Toggle>().isOn = false;
            host.Frames(1);

            var shown = host.Find("LobbyMapSettingsMenuInstaller/LevelContainer").transform.Cast<UnityEngine.Transform>().Where(x => x.gameObject.activeSelf).ToList();
            Assert.Equal("duel", Assert.Single(shown).GetComponent<SongsOfConquest.Client.Adventure.Menu.Lobby.LobbyMapSelectMenuEntry>().MapData.name);
            UnityEngine.EventSystems.ExecuteEvents.Execute(shown[0].Find("_button/_button").gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            host.Click("LobbyMapSettingsMenuInstaller/SelectButton/_button");

            Assert.Equal(duel.path, game.client.Context.GetInstance<IClientLobbyFacade>().CurrentMapProviderData.path);
            Assert.Null(host.Find("LobbyNavigation/_mapSelectMenu"));
            Assert.NotNull(host.Find("LobbyNavigation/_lobbyMenu"));
        }

        [Fact]
        public void PlayerListShowsTheMapsTeamsAndItsDropdownsSetFactionAndComputerPlayer()
        {
            Host host = OpenLobby(out IGame game, () => AddMap("duel", 2, 40));
            IClientLobbyFacade lobby = game.client.Context.GetInstance<IClientLobbyFacade>();
            PickMap(host);

            Assert.Equal(2, host.Find("LobbyPlayerMenuInstaller/ContentParent").transform.Cast<UnityEngine.Transform>().Count(x => x.gameObject.activeSelf));
            // Nothing in the client opens the rows' dropdown or picks its items, so the test does.
            var dropdown = host.Find("LobbyPlayerMenuInstaller/IconDropdown").GetComponent<SongsOfConquest.Client.Adventure.Menu.Lobby.IconDropdown>();
            dropdown.Open(IconDropdownType.Faction, 1);
            dropdown.ChooseFaction(3);
            dropdown.Open(IconDropdownType.AiMode, 1);
            dropdown.ChooseAiMode(SongsOfConquest.Common.Ai.AiMode.ComputerPlayer, SongsOfConquest.Common.Ai.AiDifficulty.Hard);

            Assert.Equal(3, lobby.GetTeamState(1).FactionIndex);
            Assert.Equal(SongsOfConquest.Common.Ai.AiDifficulty.Hard, lobby.GetTeamState(1).AiDifficulty);
            Assert.Equal(0, lobby.GetTeamState(0).FactionIndex);
        }

        private static void PickMap(Host host)
        {
            host.Click("LobbyNavigation/_mapTypeMenu/_allMapsButton/_button");
            UnityEngine.EventSystems.ExecuteEvents.Execute(host.Find("LevelContainer/EntryPrefab(Clone)/_button/_button"), new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
            host.Click("LobbyMapSettingsMenuInstaller/SelectButton/_button");
        }

        [Fact]
        public void StartButtonOpensOnceTheLocalPlayerHoldsATeamAndClosesTheGame()
        {
            Host host = OpenLobby(out IGame game, () => AddMap("duel", 2, 40));
            UIButton start = host.Find("LobbyMenuButtonsInstaller/StartGameButton").GetComponent<UIButton>();
            Assert.False(start.Interactable);

            game.client.Teams.Join(0, null);
            PickMap(host);
            Assert.True(start.Interactable);
            host.Click("LobbyMenuButtonsInstaller/StartGameButton/_button");

            Assert.False(game.properties.isOpen);
            Assert.Equal(40, game.server.Context.GetInstance<SongsOfConquest.Server.Gamestate.IServerAdventureFacade>().Level.GetMapFormat().Width);
        }

        [Fact]
        public void RandomMapPageSetsTheAgreedTemplate()
        {
            MapProviderData template = null;
            Host host = OpenLobby(out IGame game, () =>
            {
                AddMap("duel", 2, 40);
                template = AddMap("template", 3, 100, MapProviderType.Random);
            });

            host.Click("LobbyNavigation/_mapTypeMenu/_randomMapsButton/_button");
            host.Frames(10);
            host.Click("LobbyNavigation/_randomMapMenu/_confirmButton/_button");

            Assert.Equal(template.path, game.client.Context.GetInstance<IClientLobbyFacade>().CurrentMapProviderData.path);
            Assert.Equal(3, host.Find("LobbyPlayerMenuInstaller/ContentParent").transform.Cast<UnityEngine.Transform>().Count(x => x.gameObject.activeSelf));
        }

        [Fact]
        public void LobbyPreviewShowsTheChosenMapsNameAndDescription()
        {
            Host host = OpenLobby(out IGame game, () =>
            {
                AddMap("duel", 2, 40);
                var metadata = (MapFormat.AdventureMapMetadata)null;
                ProjectContext.Instance.Container.Resolve<AdventureMapProvider>().GetLevelMetadata(new MapProviderData { name = "duel", path = "duel.map" }).Wait(x => metadata = x);
                metadata.Description = "Maps/Duel/Description";
                metadata.ForcedAis = new[] { new MapFormat.AdventureMapMetadata.ForcedAi { Team = 1, IsForced = true } };
            });
            PickMap(host);

            Assert.Equal("duel", host.Find("_lobbyMenu/_mapPreview/_mapNameHeader").GetComponent<UITextMesh>().Text);
            string info = host.Find("_lobbyMenu/_mapPreview/_mpInfo").GetComponent<UITextMesh>().Text;
            Assert.Contains("Maps/Duel/Description", info);
            Assert.Contains("Lobby/MapSelect/ForcedAIHeader", info);
        }
    
        [Fact]
        public void APlayerLeavingFreesTheirTeams()
        {
            Host host = OpenLobby(out IGame game, () => AddMap("duel", 2, 40));
            IClientLobbyFacade lobby = game.client.Context.GetInstance<IClientLobbyFacade>();
            PickMap(host);
            ((LocalGame)game).Connect(1, "Friend").Teams.Join(1, null);
            var dropdown = host.Find("LobbyPlayerMenuInstaller/IconDropdown").GetComponent<SongsOfConquest.Client.Adventure.Menu.Lobby.IconDropdown>();
            dropdown.Open(IconDropdownType.Faction, 1);
            dropdown.ChooseFaction(3);
            Assert.Equal(1, lobby.GetClientForTeam(1));

            ((LocalGame)game).Disconnect(1);
            host.Frames(2);

            Assert.Equal(-1, lobby.GetClientForTeam(1));
            Assert.Equal(0, lobby.GetTeamState(1).FactionIndex);
        }
}
}
