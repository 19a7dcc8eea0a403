using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.BattleOnly;
using UnityEngine;
using UnityEngine.UI.Extensions;
using Zenject;

namespace SongsOfConquest.Client.BattleOnly
{
    /// <summary>
    /// The battlegrounds menu: the army creator opens from it for a hotseat battle, a battle
    /// against the computer or an online battle; and the selected army (the first of the
    /// developers' armies) hosts an online battle for a friend, whose join code the host-friend
    /// popup shows while it waits; or it joins the battle a friend hosts by the code typed.
    /// </summary>
    public class BattleOnlyQuickPlayMenu : MonoBehaviour
    {
        [SerializeField] private UIButton _hotseatButton;
        [SerializeField] private UIButton _versusAIButton;
        [SerializeField] private UIButton _onlineButton;
        [SerializeField] private UIButton _hostFriendButton;
        [SerializeField] private UITextMeshInputField _joinCodeInputField;
        [SerializeField] private UIButton _joinFriendButton;
        [SerializeField] private QuickPlaySelectedArmy _selectedArmy;
        [SerializeField] private HostFriendPopup _hostFriendPopup;
        [SerializeField] private DeveloperArmies _developerArmies;

        [Inject] private ISceneLoader _sceneLoader;
        [Inject] private IBattleOnlyUtility _battleOnlyUtility;
        [Inject] private IMenuSystem _menuSystem;

        private BattleOnlyArmyDefinition SelectedArmy => _developerArmies != null && _developerArmies.Entries != null && _developerArmies.Entries.Count > 0 ? _developerArmies.Entries[0] : null;

        private void Awake()
        {
            _hotseatButton.OnClicked += HandleHotseatClicked;
            _versusAIButton.OnClicked += HandleVersusAIClicked;
            _onlineButton.OnClicked += HandleOnlineClicked;
            _hostFriendButton.OnClicked += HandleHostFriendClicked;
            _joinFriendButton.OnClicked += HandleJoinFriendClicked;
        }

        private void Start()
        {
            _hostFriendButton.Interactable = SelectedArmy != null;
            _joinFriendButton.Interactable = SelectedArmy != null;
            if (SelectedArmy != null)
            {
                _selectedArmy.SetArmy(SelectedArmy, false);
            }
        }

        private void OnDestroy()
        {
            _hotseatButton.OnClicked -= HandleHotseatClicked;
            _versusAIButton.OnClicked -= HandleVersusAIClicked;
            _onlineButton.OnClicked -= HandleOnlineClicked;
            _hostFriendButton.OnClicked -= HandleHostFriendClicked;
            _joinFriendButton.OnClicked -= HandleJoinFriendClicked;
        }

        private void HandleHotseatClicked() => OpenArmyCreator(NetworkLocation.Local);
        private void HandleVersusAIClicked() => OpenArmyCreator(NetworkLocation.AI);
        private void HandleOnlineClicked() => OpenArmyCreator(NetworkLocation.Online);

        // The popup shows the hosted game's code until the friend joins (the two sides meet) or the host cancels.
        private void HandleHostFriendClicked()
        {
            _battleOnlyUtility.StartBattle(_menuSystem, BattleMode.Online, new[] { SelectedArmy }, HandleError, payload => Async.MakePrecompleted(), _hostFriendPopup.Show,
                versus => _hostFriendPopup.Hide(), (game, mode) => Async<BattleTroopPlacementDefinition[]>.MakePrecompleted(new BattleTroopPlacementDefinition[0]), () => Async.MakePrecompleted());
        }

        // The selected army joins the friend's battle of the code typed; the battle begins once both armies are declared.
        private void HandleJoinFriendClicked()
        {
            _battleOnlyUtility.JoinBattle(_menuSystem, _joinCodeInputField.InputFieldValue, SelectedArmy, HandleError, payload => Async.MakePrecompleted(), game => Async.MakePrecompleted(),
                versus => Async.MakePrecompleted(), (game, mode) => Async<BattleTroopPlacementDefinition[]>.MakePrecompleted(new BattleTroopPlacementDefinition[0]), () => Async.MakePrecompleted());
        }

        private void HandleError(BattleOnlyError error)
        {
            Debug.LogWarning("The online battle failed: " + error);
            _hostFriendPopup.Hide();
        }

        private void OpenArmyCreator(NetworkLocation location)
        {
            _sceneLoader.Load(SceneType.ArmyCreator, SceneLoaderOptions.NoLoadingScreen, container => container.Bind<NetworkLocation>().FromInstance(location).AsSingle());
        }
    }
}
