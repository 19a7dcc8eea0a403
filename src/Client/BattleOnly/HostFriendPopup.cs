/*
 * Shows a popup with a game's code for a friend to join. Show stores the game, puts its code into
 * the input field, hides the platform invite container, registers Dummy for the UI ExitMenu action
 * and slides the panel in. It returns an Async that completes when the entry tween ends. Clicking
 * the code field copies its value to the system clipboard. Cancel hides the popup and then
 * disbands the current game through the battle-only utility.
 */
using DG.Tweening;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.BattleOnly;
using SongsOfConquest.Progression;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.BattleOnly
{
    public class HostFriendPopup : MonoBehaviour
    {
        [SerializeField] CanvasGroup _canvasGroup;
        [SerializeField] UIButton _cancelButton;
        [SerializeField] UIButton _inviteFriendButton;
        [SerializeField] GameObject _platformInviteContainer;

        [SerializeField] UITextMeshInputField _gameCodeInputField;

        [Inject] IInputManager _inputManager;

        [Inject] IActivityManager _activityManager;

        [Inject] private IBattleOnlyUtility _battleOnlyUtility;

        private IGame _currentGame;

        private void Dummy() {
        }

        private void Awake()
        {
            // Handlers are added here and removed in OnDestroy, so each one is attached once for
            // the object's lifetime.
            _cancelButton.OnClicked += HandleCancelClicked;
            _inviteFriendButton.OnClicked += HandleInviteFriendsClicked;
            _gameCodeInputField.OnClickedInside += HandleGameCodeClicked;
        }

        private void OnDestroy()
        {
            _cancelButton.OnClicked -= HandleCancelClicked;
            _inviteFriendButton.OnClicked -= HandleInviteFriendsClicked;
            _gameCodeInputField.OnClickedInside -= HandleGameCodeClicked;
        }

        public Async Show(IGame game)
        {
            _currentGame = game;
            _gameCodeInputField.InputFieldValue = game.gameCode;
            _gameCodeInputField.Active = true;
            
            _inputManager.AddInputCallback(InputLevel.UI, InputActions.UI.ExitMenu, Dummy);

            _platformInviteContainer.SetActive(false);
            gameObject.SetActive(true);

            return AnimateEntry();
        }

        private void HandleGameCodeClicked(Vector2 location)
        {
            // Copies the field's current value, which Show set to the game code.
            GUIUtility.systemCopyBuffer = _gameCodeInputField.InputFieldValue;
        }

        private Async AnimateEntry()
        {
            Async asyncToReturn = new Async();
            
            // Starts the panel 10% of the screen height below its rest position, e.g. 108 units
            // down on a 1080-pixel screen. It then fades alpha from 0 to 1 and eases to y 0, both
            // over 0.2 seconds.
            _canvasGroup.transform.localPosition = Vector3.down * (Screen.height * 0.1f);
            _canvasGroup.alpha = 0;

            _canvasGroup.DOFade(1,0.2f);
            _canvasGroup.transform.DOLocalMoveY(0f,0.2f).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                // Raycasts are turned on, and the returned Async completed, only after the slide
                // finishes.
                _canvasGroup.blocksRaycasts = true;
                asyncToReturn.Complete();
            });
            
            return asyncToReturn;
        }

        private void HandleInviteFriendsClicked()
        {
        }
        
        private void HandleCancelClicked()
        {
            // Hide returns an already completed Async, so the game is disbanded once the popup is
            // inactive.
            Hide().Wait(() =>
            {
                _battleOnlyUtility.DisbandCurrentGame();
            });
        }

        public Async Hide()
        {
            gameObject.SetActive(false);
            _inputManager.Unregister(this);
            
            return Async.MakePrecompleted();
        }

        private string GetConnectString() => $"--lbId={_currentGame.gameCode}";
    }
}
