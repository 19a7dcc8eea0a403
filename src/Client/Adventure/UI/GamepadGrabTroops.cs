/*
 * A gamepad overlay for moving troops between HUD troop slots, with two flows. In the grab flow,
 * BeginGamepadGrab picks a source slot and SetGamepadGrabSelected follows the cursor.
 * EndGamepadGrab then merges, moves into an empty unlocked slot or swaps through adventure
 * commands, while CancelGamepadGrab only hides the overlay. In the context flow,
 * ShowGamepadContextMenu returns an Async<int> that CloseGamepadContext completes with the slider
 * amount, or -1 on cancel. Both flows share _currentState and the grabbed, selected and target
 * entries, and finished moves end in a short DOTween animation that hides the overlay.
 */
using System;
using System.Linq;
using DG.Tweening;
using DynamicPanels;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Bacteria;
using TMPro;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
	public class GamepadGrabTroops : MonoBehaviour
	{
		/// <summary>
		/// Which flow is active. Start and Update read it, and each ending path sets it back to
		/// Empty.
		/// </summary>
		private enum MoveState
		{
			Empty,
			GamepadGrab,
			GamepadContext,
		}

		[Inject] private IFactionLookup _factionLookup;
		[Inject] private IClientAdventureFacade _adventureFacade;
		[Inject] private IInputManager _inputManager;
		[Inject] private ISoundManager _soundManager;
		[Inject] private ITroopLookup _troopLookup;
		[Inject] private IUISelectionLayerStack _selectionLayerStack;
		[Inject] private IClientSettings _clientSettings;

		[Header("Decide amount section")]
		[SerializeField] private UITextMesh _headerText;
		[SerializeField] private UITextMesh _amountText;
		[SerializeField] private UISlider _slider;
		[SerializeField] private UIImage _knobImage;
		[SerializeField] private UIImage _fillImage;
		[SerializeField] private GameObject _nonPortraitContainer;

		[Header("Portrait section")]
		[SerializeField] private GameObject _portraitContainer;
		[SerializeField] private RectTransform _troopContainer;
		[SerializeField] private TroopPortraitBehavior _portrait;
		[SerializeField] private UITextMesh _portraitAmount;
		[SerializeField] private RectTransform _draggableContainer;
		[SerializeField] private TroopPortraitBehavior _draggablePortrait;
		[SerializeField] private UITextMesh _draggablePortraitAmount;

		[Header("Gamepad")]
		[SerializeField] private UISelectionLayer _selectionLayer;
		[SerializeField] private GameObject _cantDropHint;

		[Tooltip("Offset for the movable TroopEntry")]
		[SerializeField] private Vector2 _placementOffset = new(20, 20);

		private RectTransform _mainRectTransform;
		/// <summary>
		/// Captured in Start and restored when the context menu opens, because Swap and the move
		/// animations reposition _troopContainer.
		/// </summary>
		private Vector2 _containerLocalStartPosition;

		private MoveState _currentState = MoveState.Empty;

		/// <summary>
		/// Source of the move. _selectedEntry is the slot under the cursor, and
		/// _decideTargetTroopEntry is the split destination, which MoveTroops clears to null.
		/// </summary>
		private TroopHUDEntry _grabbedEntry;
		private TroopHUDEntry _selectedEntry;
		private TroopHUDEntry _decideTargetTroopEntry;

		/// <summary>
		/// Previous slider value, compared with the new one to choose the increase or decrease
		/// sound.
		/// </summary>
		private float _currentSliderValue;
		private float _evenSliderValue;
		/// <summary>
		/// True when the source is the only troop of a non-neutral commander. Moves out of it are
		/// then limited so the commander keeps at least one unit.
		/// </summary>
		private bool _keepOneOnSource;

		/// <summary>
		/// The amount as requested, stored before BeginGamepadGrab clamps its displayed copy, so
		/// EndGamepadGrab clamps it again.
		/// </summary>
		private int _gamepadGrabAmount;
		/// <summary>
		/// Non-null only while a context menu is open. A second ShowGamepadContextMenu call returns
		/// this same pending result.
		/// </summary>
		private Async<int> _gamepadContextAsync;
		public int TargetFormationIndex { get; private set; }

		/// <summary>
		/// Hides the overlay at startup unless a flow has already set a non-Empty state.
		/// </summary>
		private void Start() {
			if (_currentState == MoveState.Empty) gameObject.SetActive(false);

			_mainRectTransform = transform.GetComponent<RectTransform>();
			_slider.OnSliderValueChanged += HandleSliderChanged;
			_slider.OnSliderPointerUp += HandleSliderPointerUp;
			_containerLocalStartPosition = _troopContainer.localPosition;
		}

		private void OnDestroy() {
			_slider.OnSliderValueChanged -= HandleSliderChanged;
			_slider.OnSliderPointerUp -= HandleSliderPointerUp;
		}

		/// <summary>
		/// Jumps the slider between min, middle and max. With min 1 and max 10, middle is 1 + 9/2 =
		/// 5 by integer division. At 7, direction &gt; 0 gives 10, and direction &lt; 0 gives 5. At
		/// 3, direction &lt; 0 gives 1. Direction 0 leaves the value as it is.
		/// </summary>
		private void HandleSliderTabs(int direction) {
			var min = (int)_slider.SliderMinValue;
			var max = (int)_slider.SliderMaxValue;
			var middle = min + (max - min) / 2;
			var currentSectionValue = (int)_slider.SliderValue;

			var targetValue = currentSectionValue;

			if (direction < 0) // Up
				targetValue = currentSectionValue <= middle ? min : middle;
			else if (direction > 0) // Down
				targetValue = currentSectionValue >= middle ? max : middle;

			_slider.SetSliderValue(targetValue);
		}

		/// <summary>
		/// Dragging shows only the draggable portrait; otherwise the amount section and the static
		/// portrait are shown.
		/// </summary>
		private void ConfigureContainers(bool isDragging) {
			_nonPortraitContainer.SetActive(!isDragging && true);
			_portraitContainer.SetActive(!isDragging);
			_draggableContainer.gameObject.SetActive(isDragging);
		}
		
		/// <summary>
		/// Throws when the entry or its troop is null. The source slot is dimmed to 0.6 alpha and
		/// restored to 1 in EndGamepadGrab.
		/// </summary>
		public void BeginGamepadGrab(TroopHUDEntry entry, int grabAmount) {
			if (entry == null) {
				throw new ArgumentNullException(nameof(entry));
			}
			if (entry.Troop == null) {
				throw new ArgumentException($"{nameof(BeginGamepadGrab)}() got entry.Troop == null. Call on Entries with Troops");
			}
			_currentState = MoveState.GamepadGrab;
			_grabbedEntry = entry;
			_gamepadGrabAmount = grabAmount;

			_keepOneOnSource = CheckKeepOneOnSource(entry);

			_draggableContainer.anchoredPosition = Vector2.zero;

			ConfigureContainers(true);
			_headerText.Text = "Grab Troops";

			ConfigurePortrait(entry, _draggablePortrait);

			entry.TrySetEntryAlpha(0.6f);

			// Display only. With a stack of 5 and a grab of 8, the portrait shows 5. It turns
			// orange at full stack when the UI size is at least Enhanced.
			grabAmount = Mathf.Min(grabAmount, entry!.Troop!.Stats.Size);
			var maxTroopSize = entry.Troop.Stats.MaxTroopSize.GetValue();
			var text = (grabAmount == maxTroopSize) && ((int)_clientSettings.UISize >= (int)HUDUISize.Enhanced) ? grabAmount.ToString().ColorOrange() : grabAmount.ToString().White();
			_draggablePortraitAmount.text = $"{text}{"/".WarmStone()}{maxTroopSize.ToString().WarmStone()}";

			SetGamepadGrabSelected(entry);
			gameObject.SetActive(true);
		}
	
		/// <summary>
		/// Needs BeginGamepadGrab first so _grabbedEntry is set. Shows the can't-drop hint whenever
		/// CanMoveToEntry rejects this slot.
		/// </summary>
		public void SetGamepadGrabSelected(TroopHUDEntry selectedEntry) {
			_selectedEntry = selectedEntry;
			transform.position = _selectedEntry.Container.Position + (Vector3)_placementOffset;
			_cantDropHint.SetActive(!CanMoveToEntry(_selectedEntry, _grabbedEntry, _gamepadGrabAmount, _keepOneOnSource));
		}
		
		/// <summary>
		/// Merge is tested before swap because CanSwap also holds for two different troops of the
		/// same type. If no branch applies (the same troop, or a locked empty slot), nothing moves
		/// but the overlay still closes.
		/// </summary>
		public void EndGamepadGrab() {
			_grabbedEntry.TrySetEntryAlpha(1f);

			if (CanMerge(_selectedEntry, _grabbedEntry)) {
				_decideTargetTroopEntry = _selectedEntry;
				var maxGrabSize = _grabbedEntry.Troop!.Stats.Size;
				// Example: the source has 4, keep-one applies and the target is elsewhere, so the
				// cap becomes 3. A grab of 5 becomes 3, and a target with room for 2 limits the
				// move to 2.
				if (maxGrabSize > 1 && _keepOneOnSource && CheckKeepOne(_selectedEntry, _grabbedEntry)) maxGrabSize -= 1;

				var moveSize = Mathf.Min(_gamepadGrabAmount, maxGrabSize);
				moveSize = Mathf.Min(_decideTargetTroopEntry.Troop.AmountOfRoomLeft(), moveSize);
				MoveTroops(moveSize, _grabbedEntry.Troop, _selectedEntry);
			}
			else if (IsEmptyAndUnlocked(_selectedEntry)) {
				_decideTargetTroopEntry = _selectedEntry;
				var maxGrabSize = _grabbedEntry.Troop!.Stats.Size;
				// Same cap as the merge branch, but an empty slot has no room-left limit.
				if (maxGrabSize > 1 && _keepOneOnSource && CheckKeepOne(_selectedEntry, _grabbedEntry)) maxGrabSize -= 1;

				var moveSize = Mathf.Min(_gamepadGrabAmount, maxGrabSize);
				MoveTroops(moveSize, _grabbedEntry.Troop, _selectedEntry);
			}
			else if (CanSwap(_selectedEntry, _grabbedEntry)) {
				Swap();
			}
			ConfigureContainers(false);
			gameObject.SetActive(false);
			_currentState = MoveState.Empty;
		}

		public void CancelGamepadGrab() {
			ConfigureContainers(false);
			gameObject.SetActive(false);
			_currentState = MoveState.Empty;
		}
		
		/// <summary>
		/// Source and target are the same entry here. The slider then chooses an amount that the
		/// caller receives through the returned Async.
		/// </summary>
		public Async<int> ShowGamepadContextMenu(TroopHUDEntry entry) {
			if (_gamepadContextAsync != null) {
				return _gamepadContextAsync;
			}
			
			gameObject.SetActive(true);
			_gamepadContextAsync = new Async<int>();
			
			ConfigurePortrait(entry, _portrait);
			
			// Cancel completes with -1, Confirm completes with the slider value, and the SwitchTab
			// axis steps the slider through HandleSliderTabs.
			_inputManager.AddInputCallback(InputLevel.UI, InputActions.UI.Cancel, () => CloseGamepadContext(true));
			_inputManager.AddInputCallback(InputLevel.UI, InputActions.UI.Confirm, () => CloseGamepadContext(false));
			_inputManager.AddInputCallback(InputLevel.UI, new ClickAxisCallback(InputActions.UI.SwitchTab, HandleSliderTabs));
			
			_nonPortraitContainer.SetActive(true);
			_troopContainer.localPosition = _containerLocalStartPosition;
			_troopContainer.gameObject.SetActive(true);
			_decideTargetTroopEntry = entry;
			_grabbedEntry = entry;
			TargetFormationIndex = entry.FormationIndex;
			ConfigureContainers(false);
			ConfigureSliderForGamepadContext(entry);
			_slider.Interactable = true;
			_knobImage.Active = _slider.Interactable;
			_fillImage.Active = _slider.Interactable;

			// Pushed here and popped in CloseGamepadContext only if it is still on the stack.
			if (_selectionLayer != null) {
				_selectionLayerStack.Push(_selectionLayer);
			}

			_currentState = MoveState.GamepadContext;
			_slider.FocusOn();
			return _gamepadContextAsync;
		}

		/// <summary>
		/// Can be called repeatedly. The state check, the stack check and the null check on the
		/// Async make later calls do nothing, so the result is delivered once.
		/// </summary>
		public void CloseGamepadContext(bool cancel) {
			if (_currentState == MoveState.GamepadContext) {
				_inputManager.Unregister(this);
				gameObject.SetActive(false);
				_currentState = MoveState.Empty;
			}

			if (_selectionLayer != null && _selectionLayerStack.IsLayerOnStack(_selectionLayer)) {
				_selectionLayerStack.Pop(_selectionLayer);
			}

			if (_gamepadContextAsync != null) {
				// A cancel yields -1; otherwise the slider value is rounded to a whole amount.
				var amount = cancel ? -1 : Mathf.RoundToInt(_slider.SliderValue); //cancel => negative amount
				_gamepadContextAsync.Complete(amount);
				_gamepadContextAsync = null;
			}
		}
		
		/// <summary>
		/// True only for a troop of a non-neutral commander that has exactly one troop. Neutral
		/// parents and any other parent type return false.
		/// </summary>
		public bool CheckKeepOneOnSource(TroopHUDEntry entry) {
			if (entry.ParentType == TroopParentType.Commander) {
				var commanderState = _adventureFacade.Commanders.Get(entry.ParentId);
				if (!_adventureFacade.Teams.Get(commanderState.TeamId).GetIsNeutral()) {
					var troopCount = _adventureFacade.Troops.GetForCommander(entry.ParentId).Count();
					return troopCount == 1;
				}
			}
			return false;
		}

		/// <summary>
		/// Always writes the amount text to _draggablePortraitAmount, whichever portrait it is
		/// given. BeginGamepadGrab overwrites that text right after.
		/// </summary>
		private void ConfigurePortrait(TroopHUDEntry entry, TroopPortraitBehavior portrait) {
			portrait.LoadTroop(_troopLookup, entry.Troop.Reference,TroopReplacementMaterialType.None);
			_draggablePortraitAmount.text = entry.AmountText;
			portrait.SetDetails(_factionLookup.GetTroopDetails(entry.Troop.Reference, 1));
		}

		/// <summary>
		/// In the context flow, a click outside closes with cancel so the Async completes. In other
		/// states, Cancel or an outside click only hides the object and leaves the state unchanged.
		/// </summary>
		private void Update() {
			if (_currentState == MoveState.GamepadContext) {
				if (ClickedOutsidePanel()) {
					CloseGamepadContext(true);
					return;
				}
			}
			
			if (_inputManager.IsKeyDown(this, InputActions.UI.Cancel) || ClickedOutsidePanel()) {
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Issues a single swap command with both troops' id, formation index and parent. It
		/// animates the troop container from the grabbed slot to the selected slot and then resets
		/// through Close.
		/// </summary>
		private void Swap() {
			ConfigurePortrait(_grabbedEntry, _portrait);
			_decideTargetTroopEntry = _selectedEntry;

			_adventureFacade.Commands.SwapTroopPlace(_grabbedEntry.Troop.Id, _grabbedEntry.Troop.FormationIndex, _grabbedEntry.Troop.ParentId, _grabbedEntry.Troop.ParentType,
				_selectedEntry.Troop.Id, _selectedEntry.Troop.FormationIndex, _selectedEntry.Troop.ParentId, _selectedEntry.Troop.ParentType);

			_nonPortraitContainer.SetActive(false);
			var startPosition = _grabbedEntry.transform.position;
			var destination = _selectedEntry.transform.position;

			_portraitContainer.gameObject.SetActive(true);
			_troopContainer.gameObject.SetActive(true);
			_troopContainer.position = startPosition;
			AnimateSwapPosition(_troopContainer, destination);
			_soundManager.PostEvent("Adventure_HUDMoveTroopToSlot");
			Close();
		}

		/// <summary>
		/// A 0.2 s tween, after which the moved container is hidden.
		/// </summary>
		private void AnimateSwapPosition(RectTransform rectTransform, Vector2 destination) {
			rectTransform.DOMove(destination, 0.2f).SetEase(Ease.OutQuad).OnComplete(() => rectTransform.gameObject.SetActive(false));
		}

		private static bool IsEmptyAndUnlocked(TroopHUDEntry selected) {
			return selected.IsUnlocked && selected.Troop == null;
		}

		private static bool CanSwap(TroopHUDEntry selected, TroopHUDEntry grabbed) {
			return selected.Troop != null && grabbed.Troop != null && selected.Troop.Id != grabbed.Troop.Id;
		}

		/// <summary>
		/// Needs the same troop type, different troop ids, and a target size below the grabbed
		/// troop's max size.
		/// </summary>
		private static bool CanMerge(TroopHUDEntry selected, TroopHUDEntry grabbed) {
			return selected.Troop != null && grabbed.Troop != null && selected.Troop.Reference == grabbed.Troop.Reference && selected.Troop.Id != grabbed.Troop.Id && //^ different ones
			       selected.Troop.Stats.Size < grabbed.Troop.Stats.MaxTroopSize.GetValue();
		}

		/// <summary>
		/// False only when both slots belong to the same commander. Moving inside one commander
		/// never needs to leave a unit behind.
		/// </summary>
		private static bool CheckKeepOne(TroopHUDEntry selected, TroopHUDEntry grabbed) {
			return selected.ParentType != grabbed.ParentType || selected.ParentType != TroopParentType.Commander || selected.ParentId != grabbed.ParentId;
		}

		private static bool IsSameEntry(TroopHUDEntry selected, TroopHUDEntry grabbed) {
			// An exact copy of the same troop.
			return selected.Troop != null && grabbed.Troop != null && selected.Troop.Reference == grabbed.Troop.Reference && selected.Troop.Id == grabbed.Troop.Id;
		}

		/// <summary>
		/// Merge and empty-slot moves pass when the slots share a commander, keep-one is off, or
		/// the source has more than one unit. Targeting the grabbed troop itself is always allowed.
		/// </summary>
		private static bool CanMoveToEntry(TroopHUDEntry selected, TroopHUDEntry grabbed, int grabbedAmount, bool keepOne) {
			if (IsSameEntry(selected, grabbed)) {
				return true;
			}
			if (CanMerge(selected, grabbed)) {
				//Move only if it doesn't go empty
				return !CheckKeepOne(selected, grabbed) || (!keepOne || grabbed.Troop.Stats.Size > 1);
			}
			if (IsEmptyAndUnlocked(selected)) {
				//Move only if it doesn't go empty
				return !CheckKeepOne(selected, grabbed) || (!keepOne || grabbed.Troop.Stats.Size > 1);
			}
			if (CanSwap(selected, grabbed)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// True on a left-click this frame while the overlay is visible and the pointer lies
		/// outside its rect.
		/// </summary>
		private bool ClickedOutsidePanel() {
			return _inputManager.IsMouseButtonDown(this, MouseButton.Left) && gameObject.activeSelf &&
			       !RectTransformUtility.RectangleContainsScreenPoint(_mainRectTransform, _inputManager.Screen.Primary.Position);
		}
		
		/// <summary>
		/// Example: size 6 with a max of 10 gives a range of 1..6, starting at 3, and the portrait
		/// shows 3. The range never exceeds the troop's own size.
		/// </summary>
		private void ConfigureSliderForGamepadContext(TroopHUDEntry entry)
		{
			_keepOneOnSource = CheckKeepOneOnSource(entry);
            
			var troopSize = entry.Troop.Stats.Size;
			var maxTroopSize = entry.Troop.Stats.MaxTroopSize.GetValue();
			
			_slider.Transform.MonoTransform!.GetComponent<UnityEngine.UI.Slider>().direction = UnityEngine.UI.Slider.Direction.LeftToRight;

			_slider.SliderMinValue = 1;
			_slider.SliderMaxValue = Mathf.Min(maxTroopSize, troopSize);
			_evenSliderValue = troopSize * 0.5f;
			_slider.SliderValue = _evenSliderValue;
			_slider.UseWholeNumbers = true;
			_portraitAmount.Text = Mathf.RoundToInt(_evenSliderValue).ToString();
		}
		
		/// <summary>
		/// Returns (max - value, value). With max 6 and value 2, that is (4, 2).
		/// </summary>
		private (int selectedSize, int targetSize) GetSuggestedSplitUsingBalanceSizes(IUISlider slider) {
			var selectedSize = Mathf.RoundToInt(slider.SliderValue);
			return (Mathf.RoundToInt(slider.SliderMaxValue) - selectedSize, selectedSize);
		}

		/// <summary>
		/// Shows the troop's max size as the amount text. The portrait takes the defeated material
		/// when the rounded value is 0 or less.
		/// </summary>
		private void HandleSliderChanged(IUISlider slider) {
			if (Math.Abs(slider.SliderValue - _currentSliderValue) > 0.000001f) {
				if (slider.SliderValue > _currentSliderValue) {
					_soundManager.PostEvent("Common_SliderIncrease");
				}
				else if (slider.SliderValue < _currentSliderValue) {
					_soundManager.PostEvent("Common_SliderDecrease");
				}
			}
			_currentSliderValue = slider.SliderValue;
			var amount = _grabbedEntry.Troop.Stats.MaxTroopSize.GetValue();
			_amountText.Text = amount.ToString();

			var intPortraitAmount = Mathf.RoundToInt(slider.SliderValue);
			_portraitAmount.Text = intPortraitAmount.ToString();
			_portrait.SetReplacementType(intPortraitAmount > 0 ? TroopReplacementMaterialType.None : TroopReplacementMaterialType.Defeated);
			_portraitAmount.FontColor = FontColor.WarmStone;
		}

		/// <summary>
		/// Releasing the slider applies the split right away, before any Confirm press.
		/// </summary>
		private void HandleSliderPointerUp(IUISlider slider) {
			var suggestedSize = GetSuggestedSplitUsingBalanceSizes(slider);
			MoveTroopSplitDecisionMade(suggestedSize.selectedSize, suggestedSize.targetSize);
		}

		/// <summary>
		/// Example: a source of 6 with max 6 and value 2 gives sourceConfirmed 4, which is below 6,
		/// so 2 move to the target. If neither side shrinks, only the return animation runs.
		/// </summary>
		private void MoveTroopSplitDecisionMade(int sourceConfirmedSize, int destinationConfirmedSize) {
			// Confirm only target.
			if (sourceConfirmedSize < _grabbedEntry.Troop.Stats.Size) {
				MoveTroops(_grabbedEntry.Troop.Stats.Size - sourceConfirmedSize, _grabbedEntry.Troop, _decideTargetTroopEntry);
			}
			// Confirm only source.
			else if (_decideTargetTroopEntry.Troop != null && destinationConfirmedSize < _decideTargetTroopEntry.Troop.Stats.Size) {
				MoveTroops(_decideTargetTroopEntry.Troop.Stats.Size - destinationConfirmedSize, _decideTargetTroopEntry.Troop, _grabbedEntry);
			}
			else {
				AnimateTroopsUIsToDestinations();
			}
		}

		/// <summary>
		/// A split is issued only for a positive amount. Moving the whole of a single-unit troop
		/// animates the draggable portrait to the selected slot. Every other case animates the
		/// troop container back.
		/// </summary>
		private void MoveTroops(int amountToMove, ITroopState sourceTroop, TroopHUDEntry destination) {
			if (amountToMove > 0) {
				_adventureFacade.Commands.SplitTroop(sourceTroop.Id, amountToMove, destination.FormationIndex, destination.ParentId, destination.ParentType);
			}
			if (amountToMove == sourceTroop.Stats.Size && amountToMove == 1) {
				_nonPortraitContainer.SetActive(false);
				_portraitContainer.SetActive(false);
				AnimateToPosition(_draggableContainer, _selectedEntry.transform.position);
			} else {
				AnimateTroopsUIsToDestinations();
			}
			_decideTargetTroopEntry = null;
		}

		/// <summary>
		/// When the source part is 0, the container is hidden instead of animated.
		/// </summary>
		private void AnimateTroopsUIsToDestinations() {
			_nonPortraitContainer.SetActive(false);

			// The smaller animation location is the original location.
			var suggestedSize = GetSuggestedSplitUsingBalanceSizes(_slider);
			var destination = _grabbedEntry.transform.position;
			if (suggestedSize.selectedSize > 0) {
				AnimateToPosition(_troopContainer, destination);
			} else {
				_troopContainer.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Ends any flow: re-enables the selected slot, resets the state and TargetFormationIndex
		/// to -1, and unregisters this object's input.
		/// </summary>
		private void Close() {
			_draggableContainer.gameObject.SetActive(false);

			if (_selectedEntry != null) {
				_selectedEntry.EnableTooltip();
				_selectedEntry.SetInteractable(true);
				_selectedEntry = null;
			}
			_currentState = MoveState.Empty;
			TargetFormationIndex = -1;
			_inputManager.Unregister(this);
		}

		/// <summary>
		/// Close runs before the tween, so state is already reset during the 0.2 s move. Both the
		/// overlay and the container are hidden when it ends.
		/// </summary>
		private void AnimateToPosition(RectTransform rectTransform, Vector2 destination) {
			Close();
			_soundManager.PostEvent("Adventure_HUDMoveTroopToSlot");
			rectTransform.DOMove(destination, 0.2f).SetEase(Ease.OutQuad).OnComplete(() => {
				gameObject.SetActive(false);
				rectTransform.gameObject.SetActive(false);
			});
		}
	}
}
