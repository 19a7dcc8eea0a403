using System.Collections.Generic;
using System.Linq;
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
    /// against the computer or an online battle; it lists the developers' armies and the saved
    /// ones, and the army picked (at first the one last saved, else the developers' first) is the
    /// selected army, which the army editor opens to be saved under a name; the selected army
    /// hosts an online battle for a friend, whose join code the host-friend popup shows while it
    /// waits (as it does when an army is saved to play), or it joins the battle a friend hosts by
    /// the code typed.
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
        [SerializeField] private ArmyCreatorSaveArmyPopup _saveArmyPopup;
        [SerializeField] private UITransform _armyList;

        [Inject] private ISceneLoader _sceneLoader;
        [Inject] private IBattleOnlyUtility _battleOnlyUtility;
        [Inject] private IMenuSystem _menuSystem;
        [Inject] private IBattleOnlyArmyFileSerializer _armySerializer;
        [Inject] private SongsOfConquest.Client.Settings.IClientSettings _clientSettings;
        [Inject] private SongsOfConquest.Client.Menu.Utils.IMenuFactoryCollection _menuFactory;

        private BattleOnlyArmyDefinition SelectedArmy { get; set; }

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
            _saveArmyPopup.OnClosed += HandleSaveArmyPopupClosed;
            ListArmies();
        }

        // The developers' armies and the saved ones, each a button that picks it; the one last saved or picked is selected.
        private void ListArmies()
        {
            _armySerializer.LoadArmies().Wait(saved =>
            {
                foreach (Transform entry in _armyList.transform)
                {
                    Destroy(entry.gameObject);
                }
                List<BattleOnlyArmyDefinition> armies = (_developerArmies?.Entries ?? new List<BattleOnlyArmyDefinition>()).Concat(saved).ToList();
                foreach (BattleOnlyArmyDefinition army in armies)
                {
                    _menuFactory.CreateCleanButton(_armyList, army.ArmyName, () =>
                    {
                        _clientSettings.BattleOnlySelectedArmy = army.ArmyName;
                        Select(army);
                    });
                }
                Select(armies.FirstOrDefault(x => x.ArmyName == _clientSettings.BattleOnlySelectedArmy) ?? armies.FirstOrDefault());
            });
        }

        // The selected army's card shows it, and the army editor opens a copy of it.
        private void Select(BattleOnlyArmyDefinition army)
        {
            SelectedArmy = army;
            _hostFriendButton.Interactable = army != null;
            _joinFriendButton.Interactable = army != null;
            if (army != null)
            {
                _selectedArmy.SetArmy(army, false);
                _saveArmyPopup.GetComponentInChildren<ArmyCreatorMenu>(true).Open(new BattleOnlyArmyDefinition { ArmyName = army.ArmyName, Commander = army.Commander, Troops = army.Troops.ToList() });
            }
        }

        // A saved army is listed and selected; saved to play, it hosts the battle.
        private void HandleSaveArmyPopupClosed(ArmyCreatorSaveArmyPopup.CloseSaveArmyPopupDestination destination)
        {
            if (destination == ArmyCreatorSaveArmyPopup.CloseSaveArmyPopupDestination.None)
            {
                return;
            }
            ListArmies();
            if (destination == ArmyCreatorSaveArmyPopup.CloseSaveArmyPopupDestination.QuickplayMenu)
            {
                HandleHostFriendClicked();
            }
        }

        private void OnDestroy()
        {
            _saveArmyPopup.OnClosed -= HandleSaveArmyPopupClosed;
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
