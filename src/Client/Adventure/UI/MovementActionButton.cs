/*
 * Drives the adventure HUD's move button from the human controller's destination events. Start
 * wires the click, destination-set and move handlers and begins disabled with the dimmed icon;
 * OnDestroy removes the same three handlers. A destination turns the icon white with a glow, and
 * enables the button only if SetCanMove last received true. Clicking raises the move signal, which
 * this button also receives, and it answers by returning to the no-destination state.
 */
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

#pragma warning disable 0649

namespace SongsOfConquest.Client.Adventure.UI
{
    public class MovementActionButton : MonoBehaviour
    {
        [SerializeField] UIButton _moveButton;
        [SerializeField] Image _icon;
        [SerializeField] Image _softGlow;
        /// <summary>
        /// Icon tint used while there is no destination.
        /// </summary>
        [SerializeField] Color _inActiveIconColor;

        [Inject] IHumanAdventureController _humanAdventureController = null;
        [Inject] IHUDActionSignals _actionSignals = null;

        /// <summary>
        /// Read only when a destination event arrives, so changing it does not update the button
        /// until the next such event.
        /// </summary>
        bool _canMove = default;
        Common.Gamestate.ICommanderState _commander = default;


        void Start()
        {
            _moveButton.OnClicked += HandleMoveButtonClicked;
            _humanAdventureController.OnDestinationSet += HandleDestinationSet;
            _actionSignals.OnMoveToDestination += HandleMovedToDestination;

            SetAsDisable();
            SetNoDestination();
        }

        void OnDestroy()
        {
            _moveButton.OnClicked -= HandleMoveButtonClicked;
            _humanAdventureController.OnDestinationSet -= HandleDestinationSet;
            _actionSignals.OnMoveToDestination -= HandleMovedToDestination;
        }

        public void SetDestination()
        {
            _icon.color = Color.white;
            _softGlow.gameObject.SetActive(true);
        }

        public void SetNoDestination()
        {
            _icon.color = _inActiveIconColor;
            _softGlow.gameObject.SetActive(false);
            // Having no destination also means the button cannot be pressed.
            SetAsDisable();
        }

        public void SetAsDisable()
        {
            _moveButton.Interactable = false;
        }

        public void SetAsActive()
        {
            _moveButton.Interactable = true;
        }

        public void SetCanMove(bool canMove)
        {
            _canMove = canMove;
        }

        void HandleMoveButtonClicked()
        {
            _actionSignals.OnMoveToDestination.SafeInvoke();
        }

        void HandleMovedToDestination()
        {
            SetAsDisable();
            SetNoDestination();
        }

        public void SetCommander(Common.Gamestate.ICommanderState commander)
        {
            _commander = commander;
        }

        void HandleDestinationSet(int commanderId)
        {
            // Reads the commander given to SetCommander, which must be set before the first
            // destination event.
            if (_commander.Destination.HasDestination)
            {
                if(_canMove)
                {
                    SetAsActive();
                }
                else
                {
                  SetAsDisable();  
                }
                SetDestination();
            }
            else
            {
                SetAsDisable();
                SetNoDestination();
            }
        }
    }
}
