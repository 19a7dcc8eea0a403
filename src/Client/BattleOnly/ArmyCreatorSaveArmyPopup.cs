/*
 * Modal popup that names and saves the army being built in the army creator, then tells its
 * listener where to go next. Open fades and slides the panel in, fills the name field and the
 * preview from the creator's current army definition, and registers an exit-menu input callback.
 * Close hides the panel, drops the input registration and raises OnClosed with a destination. Both
 * save buttons run the same sequence: lock every control, ask the serializer whether a file
 * already exists for the typed name, confirm an overwrite if it does, then write the name into the
 * definition and settings and save. The buttons differ only in the destination: Save-and-play
 * reports QuickplayMenu and Save reports ArmyCreatorStart.
 */
using System;
using DG.Tweening;
using Zenject;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.BattleOnly;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.Serialization;

namespace SongsOfConquest.Client.BattleOnly
{
    public class ArmyCreatorSaveArmyPopup : MonoBehaviour
    {
        /// <summary>
        /// Passed to OnClosed so the listener decides what happens next; None is used for every
        /// close that did not save.
        /// </summary>
        public enum CloseSaveArmyPopupDestination
        {
            QuickplayMenu,
            ArmyCreatorStart,
            None
        }
        
        [SerializeField]
        private ArmyCreatorMenu _armyCreatorMenu;
        [SerializeField]
        private QuickPlaySelectedArmy _selectedArmy;
        [SerializeField]
        private UIButton _saveAndPlayButton;
        [SerializeField]
        private UIButton _saveButton;
        [SerializeField]
        private UITextMeshInputField _nameField;
        
        [SerializeField]
        private GameObject _container;
        [SerializeField]
        private UIButton _closeButton;
        [SerializeField]
        private CanvasGroup _topCanvasGroup;
        [SerializeField]
        private RectTransform _tweeningTransform;
        [SerializeField]
        private UIButton _uiBlocker;
        
        [Inject]
        private IInputManager _inputManager;
        [Inject]
        private IBattleOnlyArmyFileSerializer _armySaver;
        [Inject]
        private IMenuSystem _menuSystem;
        [Inject]
        private ILocalizationHandler _localizationHandler;
        [Inject]
        private IClientSettings _clientSettings;
        
        /// <summary>
        /// Raised by Close with the chosen destination, including closes from the close button, the
        /// background blocker and the exit-menu input.
        /// </summary>
        public Action<CloseSaveArmyPopupDestination> OnClosed;
        
        /// <summary>
        /// Guards Open so a repeated call does not restart the tweens or register a second
        /// exit-menu callback.
        /// </summary>
        private bool _isOpen;

        private void OnEnable()
        {
            _closeButton.OnClicked += CloseNoAction;
            _uiBlocker.OnClicked += CloseNoAction;
            _saveAndPlayButton.OnClicked += HandleSaveAndPlayButton;
            _saveButton.OnClicked += HandleSaveButton;
            
            _nameField.OnInputFieldChanged += HandleNameInputFieldChange;
        }
        
        private void OnDisable()
        {
            _closeButton.OnClicked -= CloseNoAction;
            _uiBlocker.OnClicked -= CloseNoAction;
            _saveAndPlayButton.OnClicked -= HandleSaveAndPlayButton;
            _saveButton.OnClicked -= HandleSaveButton;
            
            _nameField.OnInputFieldChanged -= HandleNameInputFieldChange;
        }

        public void Open() {
            if (_isOpen == false) {
                _isOpen = true;
            
                // Stops any fade or slide still running from an earlier open so it does not fight
                // the new tweens.
                _topCanvasGroup.DOKill();
                _tweeningTransform.DOKill();
            
                _container.SetActive(true);
                _topCanvasGroup.alpha = 0.0f;
                _topCanvasGroup.DOFade(1.0f, 0.2f);
                // Starts the panel below its resting spot by a tenth of the screen height (108
                // units on a 1080-pixel screen), so the tween to anchored Y 0 slides it up into
                // place.
                _tweeningTransform.localPosition += Vector3.down * (Screen.height * 0.1f);
                _tweeningTransform.DOAnchorPosY(0, 0.2f).SetEase(Ease.OutCubic);

                // Unlocks controls that an earlier save locked; the two save buttons are narrowed
                // again just below by the name check.
                SetAllButtonsInteractable(true);

                _selectedArmy.SetArmy(_armyCreatorMenu.CurrentArmyDefinition, true);
                
                _nameField.ActivateInputField();
                _nameField.InputFieldValue = _armyCreatorMenu.CurrentArmyDefinition.ArmyName;
                // Saving is allowed only with a non-empty name; HandleNameInputFieldChange applies
                // the same rule while the user types.
                _saveButton.Interactable = !String.IsNullOrEmpty(_armyCreatorMenu.CurrentArmyDefinition.ArmyName);
                _saveAndPlayButton.Interactable = !String.IsNullOrEmpty(_armyCreatorMenu.CurrentArmyDefinition.ArmyName);
                
                _inputManager.AddInputCallback(InputLevel.Popup, InputActions.UI.ExitMenu, CloseNoAction);
            }
        }
        
        /// <summary>
        /// Does not check _isOpen, so it still runs and raises OnClosed when the popup is already
        /// closed.
        /// </summary>
        public void Close(CloseSaveArmyPopupDestination destination = CloseSaveArmyPopupDestination.None)
        {
            _isOpen = false;
            _container.SetActive(false);
            
            _inputManager.Unregister(this);
            OnClosed.SafeInvoke(destination);
        }

        private void CloseNoAction() {
            Close(CloseSaveArmyPopupDestination.None);
        }
        
        private void CloseAndGotoStart() {
            Close(CloseSaveArmyPopupDestination.ArmyCreatorStart);
        }
        
        private void CloseAndPlay() {
            Close(CloseSaveArmyPopupDestination.QuickplayMenu);
        }

        /// <summary>
        /// Locks all controls first so no button can fire again while the asynchronous existence
        /// check, the confirm popup or the save is pending.
        /// </summary>
        private void HandleSaveAndPlayButton() {
            SetAllButtonsInteractable(false);
            
            _armySaver.Exists(_armyCreatorMenu.CurrentArmyDefinition, _nameField.InputFieldValue).Wait(existsResult =>
            {
                // The confirm popup is placed at this button's screen position; declining only
                // unlocks the controls and leaves the popup open with the typed name.
                if (existsResult == true)
                    _menuSystem.ShowConfirmPopup(_localizationHandler.GetText("Common/AreYouSure"), _localizationHandler.GetText("BattleOnly/ArmyCreator/ReplaceExistingFileConfirmation/Description"), new Vector2(_saveAndPlayButton.transform.position.x, _saveAndPlayButton.transform.position.y), true, InputLevel.GlobalPopup)
                        .Wait(confirmation =>
                        {
                            if (confirmation == true)
                                PerformSave(CloseAndPlay);
                            else
                                SetAllButtonsInteractable(true);
                        });
                else
                    PerformSave(CloseAndPlay);
            });
        }

        /// <summary>
        /// Same flow as HandleSaveAndPlayButton, except that a completed save closes with
        /// ArmyCreatorStart instead of QuickplayMenu.
        /// </summary>
        private void HandleSaveButton() {
            SetAllButtonsInteractable(false);
            
            _armySaver.Exists(_armyCreatorMenu.CurrentArmyDefinition, _nameField.InputFieldValue).Wait(existsResult =>
            {
                if (existsResult == true)
                    _menuSystem.ShowConfirmPopup(_localizationHandler.GetText("Common/AreYouSure"), _localizationHandler.GetText("BattleOnly/ArmyCreator/ReplaceExistingFileConfirmation/Description"), new Vector2(_saveButton.transform.position.x, _saveButton.transform.position.y), true, InputLevel.GlobalPopup)
                        .Wait(confirmation =>
                        {
                            if (confirmation == true)
                                PerformSave(CloseAndGotoStart);
                            else
                                SetAllButtonsInteractable(true);
                        });
                else
                    PerformSave(CloseAndGotoStart);
            });
        }

        /// <summary>
        /// The name is written into the definition before saving so the stored file carries the
        /// typed name, and it is also recorded as the selected army in client settings; the close
        /// callback runs only after SaveArmy completes.
        /// </summary>
        private void PerformSave(Action operationCompleteCallback)
        {
            _armyCreatorMenu.UpdateNameToCurrentArmyDefinition(_nameField.InputFieldValue);
            _clientSettings.BattleOnlySelectedArmy = _nameField.InputFieldValue;
            _armySaver.SaveArmy(_armyCreatorMenu.CurrentArmyDefinition).Wait(operationCompleteCallback);
        }

        private void HandleNameInputFieldChange(IUITextMeshInputField obj)
        {
            // Mirrors the typed name in the preview so it matches the field before anything is
            // saved.
            _selectedArmy.SetNewName(obj.InputFieldValue);
            _saveButton.Interactable = !String.IsNullOrEmpty(obj.InputFieldValue);
            _saveAndPlayButton.Interactable = !String.IsNullOrEmpty(obj.InputFieldValue);
        }

        private void SetAllButtonsInteractable(bool interactableValue) {
            _closeButton.Interactable = interactableValue;
            _uiBlocker.Interactable = interactableValue;
            _saveAndPlayButton.Interactable = interactableValue;
            _saveButton.Interactable = interactableValue;
            _nameField.Interactable = interactableValue;
        }
    }
}
