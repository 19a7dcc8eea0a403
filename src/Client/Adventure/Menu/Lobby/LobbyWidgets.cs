using System;
using Fennelia.Networking.Games.Teams;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Adventure.Menu.Lobby
{
    // One team's row of the lobby player list.
    public class LobbyPlayerEntry : MonoBehaviour
    {
        [SerializeField] private TeamColorController _colorController;
        [SerializeField] private FactionUIController _factionController;
        [SerializeField] private UITextMesh _nameText;
        [SerializeField] private UIButton _settingsButton;

        private IconDropdown _iconDropdown;
        private PlatformUserMenu _platformUserMenu;

        public event Action<LobbyPlayerEntry> OnSettingsClicked;

        public ILobbyTeamState LobbyTeamState { get; private set; }
        public Team NetworkTeam { get; private set; }
        public int TeamId => LobbyTeamState?.Id ?? -1;
        public bool IsOpen { get; private set; }
        public TeamColorController ColorController => _colorController;
        public FactionUIController FactionController => _factionController;

        private void Awake()
        {
            if (_settingsButton != null)
            {
                _settingsButton.OnClicked += () => OnSettingsClicked?.Invoke(this);
            }
        }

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
            if (LobbyTeamState == null)
            {
                return;
            }

            if (_nameText != null)
            {
                _nameText.Text = LobbyTeamState.StoredName;
            }

            _factionController?.SetFaction(LobbyTeamState.FactionIndex);
        }

        // Shows the team's colour again after it changed.
        public void CheckTeamColor()
        {
            if (_colorController != null && LobbyTeamState != null)
            {
                _colorController.Color = LobbyTeamState.Color;
            }
        }

        public void RefreshPartnership(int teamId)
        {
            if (teamId == TeamId)
            {
                Refresh(IsOpen);
            }
        }
    }

    // The dropdowns of a lobby row: colour, faction, starting wielder, computer player and
    // partnership; each change is raised with the team it is for.
    public class IconDropdown : MonoBehaviour
    {
        public event Action<int, int> OnChangeColor;
        public event Action<int, int> OnChangeFaction;
        public event Action<CommanderReference, int> OnChangeWielder;
        public event Action<AiMode, AiDifficulty, int> OnChangeAIMode;
        public event Action<int, int> OnChangePartnership;

        public IconDropdownType OpenType { get; private set; }
        public int TeamId { get; private set; } = -1;

        public void Open(IconDropdownType type, int teamId)
        {
            OpenType = type;
            TeamId = teamId;
            gameObject.SetActive(true);
        }

        public void Close()
        {
            OpenType = IconDropdownType.None;
            gameObject.SetActive(false);
        }

        public void ChooseColor(int colorId)
        {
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

    // The panel of one team's player settings in the lobby.
    public class LobbyPlayerSettingsMenu : MonoBehaviour
    {
        public ILobbyTeamState Team { get; private set; }

        public void Show(ILobbyTeamState team)
        {
            Team = team;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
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

        protected override void Init()
        {
            base.Init();
            OnClicked -= Advance;
            OnClicked += Advance;
        }

        public new void Reset()
        {
            CurrentSortMode = SortMode.None;
        }

        private void Advance()
        {
            CurrentSortMode = CurrentSortMode == SortMode.Descending ? SortMode.None : CurrentSortMode + 1;
        }
    }
}
