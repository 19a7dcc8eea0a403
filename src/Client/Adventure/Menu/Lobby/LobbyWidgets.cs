/*
 * Widgets of the lobby screen. Each player row keeps its team's lobby state and redraws itself
 * from the lobby facade when Refresh is called. Its buttons open a shared IconDropdown for the
 * row's team id. The dropdown rebuilds its item buttons on every Open and, on a pick, raises a
 * change event that carries the choice and that team id, so whoever listens applies it. The
 * remaining classes are a settings panel that draws one team's player settings through a details
 * drawer built on first use, a selectable random-map entry that tells single clicks from double
 * clicks, and a table header button that cycles a sort mode.
 */
using System;
using Fennelia.Networking.Games.Teams;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    // One team's row of the lobby player list: who plays the team, and buttons that take the open team for the local
    // player and open the dropdown of its colour, faction, starting commander, computer player and partnership.
    public class LobbyPlayerEntry : MonoBehaviour
    {
        /// <summary>
        /// Serialized references set on the prefab; Refresh and the handlers in Awake assume all of
        /// them are assigned.
        /// </summary>
        [SerializeField] private TeamColorController _colorController;
        [SerializeField] private FactionUIController _factionController;
        [SerializeField] private UITextMesh _nameText;
        [SerializeField] private UIButton _nameButton;
        [SerializeField] private UIButton _settingsButton;
        [SerializeField] private UIButton _takeTeamButton;
        [SerializeField] private UIButton _colorButton;
        [SerializeField] private UIButton _factionButton;
        [SerializeField] private UIButton _wielderButton;
        [SerializeField] private UIButton _aiModeButton;
        [SerializeField] private UIButton _partnershipButton;

        [Inject] private IClientLobbyFacade _lobbyFacade;
        [Inject] private NetworkLocation _networkLocation;
        [Inject] private IFactionLookup _factionLookup;
        [Inject] private IWielderLookup _wielderLookup;
        [Inject] private ILocalizationHandler _localization;
        [Inject] private Fennelia.Networking.IGame _game;
        [Inject] private SongsOfConquest.SocialPlatforms.IPlatformUtility _platformUtility;
        [Inject] private SongsOfConquest.Common.Bacterias.IBacteriaLookup _bacteriaLookup;

        /// <summary>
        /// Both come from SetEntry, so the dropdown and name buttons only work after a row has been
        /// given its entry.
        /// </summary>
        private IconDropdown _iconDropdown;
        private PlatformUserMenu _platformUserMenu;

        public event Action<LobbyPlayerEntry> OnSettingsClicked;

        public ILobbyTeamState LobbyTeamState { get; private set; }
        public Team NetworkTeam { get; private set; }
        /// <summary>
        /// -1 until SetEntry supplies a team state; the dropdown and join calls then receive -1 as
        /// the team.
        /// </summary>
        public int TeamId => LobbyTeamState?.Id ?? -1;
        public bool IsOpen { get; private set; }
        public TeamColorController ColorController => _colorController;
        public FactionUIController FactionController => _factionController;

        private void Awake()
        {
            // Each dropdown button opens the shared dropdown for this row's current TeamId, read
            // when clicked, so a row that is handed another team needs no new handlers.
            _settingsButton.OnClicked += () => OnSettingsClicked?.Invoke(this);
            _takeTeamButton.OnClicked += () => _lobbyFacade.NetworkTeamManager.Join(TeamId, null);
            _colorButton.OnClicked += () => _iconDropdown.Open(IconDropdownType.Color, TeamId);
            _factionButton.OnClicked += () => _iconDropdown.Open(IconDropdownType.Faction, TeamId);
            _wielderButton.OnClicked += () => _iconDropdown.Open(IconDropdownType.Wielder, TeamId);
            _aiModeButton.OnClicked += () => _iconDropdown.Open(IconDropdownType.AiMode, TeamId);
            _partnershipButton.OnClicked += () => _iconDropdown.Open(IconDropdownType.Partnership, TeamId);
            _nameButton.OnClicked += HandleNameClicked;
        }

        // The name opens the user menu of the row's player (naming the team, and the player's profile actions).
        private void HandleNameClicked()
        {
            // A user id exists only while a client holds the team; an open or computer-controlled
            // team passes a null user to the menu, which still gets the team state.
            string userId = _lobbyFacade.HasClient(TeamId) ? _game.GetNetworkPlayer(_lobbyFacade.GetClientForTeam(TeamId))?.userID : null;
            _platformUserMenu.Show(_nameButton.Position, string.IsNullOrEmpty(userId) ? null : _platformUtility.TryParseFromString(userId), LobbyTeamState);
        }

        /// <summary>
        /// Keeps the previous open flag, which is false before the first Refresh(true), so a newly
        /// set row starts with its take and edit buttons off.
        /// </summary>
        public void SetEntry(ILobbyTeamState team, Team networkTeam, IconDropdown iconDropdown, PlatformUserMenu platformUserMenu)
        {
            LobbyTeamState = team;
            NetworkTeam = networkTeam;
            _iconDropdown = iconDropdown;
            _platformUserMenu = platformUserMenu;
            Refresh(IsOpen);
        }

        public void Refresh(bool isOpen)
        {
            IsOpen = isOpen;
            // Without a team state there is nothing to draw, but the open flag is still stored for
            // the next SetEntry.
            if (LobbyTeamState == null)
            {
                return;
            }

            // A team held by a player shows the player; an open team its computer player or that it is open.
            bool hasClient = _lobbyFacade.HasClient(TeamId);
            // The local player's own row stays editable even when they are not hosting.
            bool isLocal = _lobbyFacade.IsClientInTeam(TeamId, _lobbyFacade.LocalClientId);
            // Example: a row held by a client shows that client's name; an empty row shows the
            // team's stored name instead.
            _nameText.Text = hasClient ? _lobbyFacade.GetClientName(_lobbyFacade.GetClientForTeam(TeamId)) : LobbyTeamState.StoredName;
            _factionController.SetFaction(LobbyTeamState.FactionIndex);
            _colorController.Color = LobbyTeamState.Color;

            // One machine seats a human on each team it takes in hotseat; elsewhere a player holds one team.
            bool canTake = _networkLocation == NetworkLocation.Hotseat || _lobbyFacade.GetForClient(_lobbyFacade.LocalClientId).Length == 0;
            // Example: online, when the local client already holds a team, GetForClient is
            // non-empty, so the take button is hidden on every other open row.
            _takeTeamButton.Active = isOpen && !hasClient && LobbyTeamState.AiMode == AiMode.None && canTake;
            // The host may edit any row while the lobby is open; other players may edit only their
            // own.
            bool canEdit = isOpen && (_lobbyFacade.IsHosting || isLocal);
            _colorButton.Interactable = canEdit;
            _factionButton.Interactable = canEdit;
            _wielderButton.Interactable = canEdit;
            _partnershipButton.Interactable = canEdit;
            // Only the host can give a computer player to a team that no client holds.
            _aiModeButton.Active = isOpen && _lobbyFacade.IsHosting && !hasClient;

            _colorButton.Text = LobbyTeamState.Color.ToString();
            _factionButton.Text = IconDropdown.FactionText(LobbyTeamState.FactionIndex, _factionLookup, _localization);
            _wielderButton.Text = IconDropdown.WielderText(LobbyTeamState.StartingCommander, _wielderLookup, _localization);
            _aiModeButton.Text = IconDropdown.AiModeText(LobbyTeamState.AiMode, LobbyTeamState.AiDifficulty, _localization);

            // The faction's and the starting commander's lobby details, drawn when their buttons are hovered.
            var faction = _factionLookup.GetFaction(LobbyTeamState.FactionIndex);
            // A faction that the lookup doesn't know, such as the random index, gets no hover
            // details.
            _factionButton.SetDetails(faction == null ? null : new SongsOfConquest.Client.Lobby.FactionLobbyDetails { TitleKey = faction.NameKey, LoreText = faction.DescriptionKey });
            // No commander and the random commander are not looked up, so neither shows hover
            // details.
            var wielder = LobbyTeamState.StartingCommander == null || LobbyTeamState.StartingCommander == CommanderReference.Random ? null : _wielderLookup.Get(LobbyTeamState.StartingCommander);
            _wielderButton.SetDetails(wielder == null ? null : new SongsOfConquest.Client.Lobby.CommanderLobbyDetails { WielderDef = wielder, BacteriaLookup = _bacteriaLookup, FactionLookup = _factionLookup });
            _partnershipButton.Text = LobbyTeamState.PartnershipIndex.ToString();
        }

        // Shows the team's colour again after it changed.
        public void CheckTeamColor()
        {
            // Both may be missing when this runs before SetEntry or on a row without its colour
            // controller.
            if (_colorController != null && LobbyTeamState != null)
            {
                _colorController.Color = LobbyTeamState.Color;
            }
        }

        public void RefreshPartnership(int teamId)
        {
            // Every row gets the partnership notice; only the row whose team changed redraws.
            if (teamId == TeamId)
            {
                Refresh(IsOpen);
            }
        }
    }

    // The dropdown of a lobby row: colour, faction, starting wielder, computer player or
    // partnership; opened for a team, it lists an item button per choice, and a pick is raised with the team it is for.
    public class IconDropdown : MonoBehaviour
    {
        // The computer players' difficulties offered, easiest first.
        private static readonly AiDifficulty[] Difficulties = { AiDifficulty.Simple, AiDifficulty.Fair, AiDifficulty.Risky, AiDifficulty.Worthy, AiDifficulty.Challenging, AiDifficulty.Overwhelming, AiDifficulty.Deadly };
        // The faction index that the game turns into a random playable faction when it starts.
        private const int RandomFaction = 99;

        [SerializeField] private UITransform _itemContainer;
        [SerializeField] private UIButton _itemPrefab;

        [Inject] private IClientLobbyFacade _lobbyFacade;
        [Inject] private IFactionLookup _factionLookup;
        [Inject] private IWielderLookup _wielderLookup;
        [Inject] private ILocalizationHandler _localization;

        private readonly System.Collections.Generic.List<UIButton> _items = new System.Collections.Generic.List<UIButton>();

        public event Action<int, int> OnChangeColor;
        public event Action<int, int> OnChangeFaction;
        public event Action<CommanderReference, int> OnChangeWielder;
        public event Action<AiMode, AiDifficulty, int> OnChangeAIMode;
        public event Action<int, int> OnChangePartnership;

        public IconDropdownType OpenType { get; private set; }
        public int TeamId { get; private set; } = -1;

        /// <summary>
        /// Index 99 shows the random text; an index that the lookup doesn't know shows
        /// "Common/None". The key is then passed to localization.
        /// </summary>
        public static string FactionText(int factionIndex, IFactionLookup factions, ILocalizationHandler localization)
        {
            return localization.GetText(factionIndex == RandomFaction ? "Common/Random" : factions.GetFaction(factionIndex)?.NameKey ?? "Common/None");
        }

        public static string WielderText(CommanderReference wielder, IWielderLookup wielders, ILocalizationHandler localization)
        {
            // An unknown commander falls back to its own Name, which is passed to GetText in place
            // of a key.
            return localization.GetText(wielder == null || wielder == CommanderReference.Random ? "Common/Random" : wielders.Get(wielder)?.NameKey ?? wielder.Name);
        }

        public static string AiModeText(AiMode aiMode, AiDifficulty difficulty, ILocalizationHandler localization)
        {
            // The key is built from the enum name, so Fair gives "Common/AiMode/Fair". For a human
            // the difficulty is ignored.
            return localization.GetText(aiMode == AiMode.None ? "Common/AiMode/Human" : $"Common/AiMode/{difficulty}");
        }

        public void Open(IconDropdownType type, int teamId)
        {
            // Clearing first means that opening for another team or type replaces the list rather
            // than adding to it.
            Close();
            OpenType = type;
            TeamId = teamId;
            gameObject.SetActive(true);
            // The team is used only by the wielder list, to offer that team's faction's
            // commanders.
            ILobbyTeamState team = _lobbyFacade.GetTeamState(teamId);
            switch (type)
            {
                case IconDropdownType.Color:
                    for (int color = 0; color < LobbyState.MaxTeams; color++)
                    {
                        // A for loop shares one variable across its iterations, so each closure
                        // needs its own copy; without it every item would pick the final value.
                        int picked = color;
                        AddItem("Color" + color, color.ToString(), () => ChooseColor(picked));
                    }
                    break;
                case IconDropdownType.Faction:
                    AddItem("Random", FactionText(RandomFaction, _factionLookup, _localization), () => ChooseFaction(RandomFaction));
                    foreach (var faction in _factionLookup.GetPlayableFactions())
                    {
                        AddItem(faction.ToString(), FactionText((int)faction, _factionLookup, _localization), () => ChooseFaction((int)faction));
                    }
                    break;
                case IconDropdownType.Wielder:
                    AddItem("Random", WielderText(CommanderReference.Random, _wielderLookup, _localization), () => ChooseWielder(CommanderReference.Random));
                    // The list follows the team's current faction, so it changes after a faction
                    // pick.
                    foreach (var wielder in _wielderLookup.GetByFaction(team.FactionIndex))
                    {
                        AddItem(wielder.Identifier, _localization.GetText(wielder.NameKey), () => ChooseWielder(new CommanderReference(wielder)));
                    }
                    break;
                case IconDropdownType.AiMode:
                // Quick play offers the same human and difficulty items as the normal
                // computer-player dropdown.
                case IconDropdownType.QuickPlayAiMode:
                    AddItem("Human", AiModeText(AiMode.None, AiDifficulty.Passive, _localization), () => ChooseAiMode(AiMode.None, AiDifficulty.Passive));
                    foreach (var difficulty in Difficulties)
                    {
                        AddItem(difficulty.ToString(), AiModeText(AiMode.ComputerPlayer, difficulty, _localization), () => ChooseAiMode(AiMode.ComputerPlayer, difficulty));
                    }
                    break;
                case IconDropdownType.Partnership:
                    // Example: on a map with 4 players the items run from -1 to 3, five entries in
                    // all.
                    for (int partnership = -1; partnership < _lobbyFacade.CurrentMap.GetTotalPlayerCount(); partnership++)
                    {
                        int picked = partnership;
                        AddItem("Partnership" + partnership, partnership.ToString(), () => ChoosePartnership(picked));
                    }
                    break;
            }
        }

        // An item button named by its choice, with the choice's text.
        private void AddItem(string name, string text, Action choose)
        {
            UIButton item = Instantiate(_itemPrefab, _itemContainer.MonoTransform);
            item.name = name;
            item.Text = text;
            item.Active = true;
            // The item forwards to the choice it was made for; the choice raises the dropdown's
            // event for the team that was open.
            item.OnClicked += () => choose();
            _items.Add(item);
        }

        /// <summary>
        /// Destroys every item button, so the next Open starts from an empty container; TeamId is
        /// kept until the next Open.
        /// </summary>
        public void Close()
        {
            foreach (UIButton item in _items)
            {
                Destroy(item.gameObject);
            }
            _items.Clear();
            OpenType = IconDropdownType.None;
            gameObject.SetActive(false);
        }

        public void ChooseColor(int colorId)
        {
            // Each pick raises its event with the team chosen in Open, then closes the dropdown,
            // which also destroys the item that was clicked.
            OnChangeColor?.Invoke(colorId, TeamId);
            Close();
        }

        public void ChooseFaction(int factionId)
        {
            OnChangeFaction?.Invoke(factionId, TeamId);
            Close();
        }

        public void ChooseWielder(CommanderReference wielder)
        {
            OnChangeWielder?.Invoke(wielder, TeamId);
            Close();
        }

        public void ChooseAiMode(AiMode aiMode, AiDifficulty difficulty)
        {
            OnChangeAIMode?.Invoke(aiMode, difficulty, TeamId);
            Close();
        }

        public void ChoosePartnership(int partnershipId)
        {
            OnChangePartnership?.Invoke(partnershipId, TeamId);
            Close();
        }
    }

    // The panel of one team's player settings in the lobby: its details drawn into the content, until its close button hides it.
    public class LobbyPlayerSettingsMenu : MonoBehaviour
    {
        [SerializeField] private UITransform _content;
        [SerializeField] private UIButton _closeButton;
        [SerializeField] private SongsOfConquest.Common.Details.DetailsComponentManifest _detailsComponentManifest;
        [SerializeField] private MenuIconManifest _menuIconManifest;
        [SerializeField] private SongsOfConquest.Client.Menu.Utils.MenuFactoryCollectionSettings _menuFactorySettings;

        [Inject] private DiContainer _container;
        [Inject] private IClientLobbyFacade _lobbyFacade;
        [Inject] private ILocalizationHandler _localization;

        private SongsOfConquest.Common.Details.IDetailsDrawer _drawer;

        public ILobbyTeamState Team { get; private set; }

        private void Awake()
        {
            _closeButton.OnClicked += Hide;
        }

        public void Show(ILobbyTeamState team)
        {
            Team = team;
            gameObject.SetActive(true);
            if (_drawer == null)
            {
                // The drawer is built once in a child container, so the details bindings don't
                // reach the scene's container; later calls reuse it.
                DiContainer container = _container.CreateSubContainer();
                SongsOfConquest.Common.Details.DetailsDrawer.Install(container, _detailsComponentManifest, _menuIconManifest, _menuFactorySettings);
                _drawer = container.Resolve<SongsOfConquest.Common.Details.IDetailsDrawer>();
            }
            TeamPlayerSettings settings = team.PlayerSettings;
            // Each Show restarts the build into the content, so the panel always reflects the team
            // that was passed in.
            _drawer.StartBuild(_content, _content);
            new LobbyPlayerSettingsDetails
            {
                // Same rule as the player row: the holding client's name, or otherwise the team's
                // stored name.
                PlayerName = _lobbyFacade.HasClient(team.Id) ? _lobbyFacade.GetClientName(_lobbyFacade.GetClientForTeam(team.Id)) : team.StoredName,
                IncomeMultiple = settings.IncomeMultiple,
                TroopProductionMultiple = settings.TroopProductionMultiple,
                StartWithMarketPlace = settings.StartWithMarketPlace,
                XPBonusMultiple = settings.XPBonusMultiple,
                UsingDefaultSettings = settings.IncomeMultiple == 1f && settings.TroopProductionMultiple == 1f && !settings.StartWithMarketPlace && settings.XPBonusMultiple == 1f,
            }.Draw(_drawer, _localization);
        }

        public void Hide()
        {
            // Clearing the team lets callers see that no team's settings are shown.
            Team = null;
            gameObject.SetActive(false);
        }
    }

    // One random map template of the lobby's random map list.
    public class LobbyRandomMapPreviewEntry : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Selectable _selectable;
        [SerializeField] private UITextMesh _nameText;
        [SerializeField] private GameObject _selectedFrame;

        public event Action<LobbyRandomMapPreviewEntry> OnSelect;
        public event Action<LobbyRandomMapPreviewEntry> OnDoubleClicked;

        public MapProviderData MapProviderData { get; private set; }
        public MapFormat.AdventureMapMetadata Metadata { get; private set; }
        public bool IsSelected { get; private set; }

        public void SetMap(MapProviderData mapProviderData, MapFormat.AdventureMapMetadata metadata)
        {
            MapProviderData = mapProviderData;
            Metadata = metadata;
            if (_nameText != null)
            {
                // A null map data clears the name.
                _nameText.Text = mapProviderData?.name;
            }
        }

        public void SetSelected(bool selected)
        {
            IsSelected = selected;
            _selectedFrame?.SetActive(selected);
        }

        public Selectable GetSelectable()
        {
            return _selectable;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A double click reaches here after its first click already raised OnSelect, so the
            // entry is selected before the double-click event.
            if (eventData.clickCount >= 2)
            {
                OnDoubleClicked?.Invoke(this);
            }
            else
            {
                OnSelect?.Invoke(this);
            }
        }
    }

    // A column header that sorts a table: each click goes none, ascending, descending, none...
    public class TableSortUIButton : UIButton
    {
        public enum SortMode
        {
            None,
            Ascending,
            Descending
        }

        public SortMode CurrentSortMode { get; private set; }

        /// <summary>
        /// Unsubscribing first keeps a repeated Init from adding a second Advance, which would step
        /// two modes per click.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            OnClicked -= Advance;
            OnClicked += Advance;
        }

        /// <summary>
        /// Returns the header to unsorted without a click, so it can be cleared when another column
        /// is sorted.
        /// </summary>
        public new void Reset()
        {
            CurrentSortMode = SortMode.None;
        }

        private void Advance()
        {
            // Steps through the enum: None becomes Ascending and Ascending becomes Descending,
            // while Descending wraps to None.
            CurrentSortMode = CurrentSortMode == SortMode.Descending ? SortMode.None : CurrentSortMode + 1;
        }
    }
}
