/*
 * Drives one pooled notification widget. SetEntry fills it from an information object, activates
 * the one button that matches its type and applies glow colors. It then either plays a drop-in
 * intro or shows the widget at once. The text label slides out and fades, and reappears on hover
 * or on gamepad selection. Initialize wires input across every type's button and Dispose unwires
 * it. Clicks, right-clicks and gamepad submits become OnMoreInformation, OnDismissed and
 * OnSelected callbacks for the owning HUD.
 */
using DG.Tweening;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
	public class NotificationHUDEntry : INotificationHUDEntry, IPoolable, IInitializable, IDisposable
	{
		private Settings _settings;
		private ISoundManager _soundManager;
		private IAsyncTaskProcessor _taskProcessor;
		private readonly ILocalizationHandler _localizationHandler;
		private readonly IClientSettings _clientSettings;
		private NotificationHUDEntryInformation _entryInfo;
		/// <summary>
		/// _selected and _hovered are combined in RefreshShowText to decide whether the label stays
		/// visible.
		/// </summary>
		private bool _selected;
		private bool _hovered;
		private readonly IInputManager _inputManager;

		public NotificationHUDEntryInformation Information => _entryInfo;

		public bool Active
		{
			get => _settings.Container.activeSelf;
			set => _settings.Container.SetActive(value);
		}

		public Action<NotificationHUDEntryInformation> OnMoreInformation { get; set; }
		public Action<NotificationHUDEntryInformation> OnDismissed { get; set; }
		public Action OnSelected { get; set; }

		[Inject]
		public NotificationHUDEntry(Settings settings, ISoundManager soundManager, IAsyncTaskProcessor taskProcessor, ILocalizationHandler localizationHandler, IClientSettings clientSettings, IInputManager inputManager)
		{
			_settings = settings;
			_soundManager = soundManager;
			_taskProcessor = taskProcessor;
			_localizationHandler = localizationHandler;
			_clientSettings = clientSettings;
			_inputManager = inputManager;
		}

		public Async AnimateDismiss()
		{
			Async dismissAsync = new Async();

			// Slides the widget 500 units right over 0.2 s, then waits one more frame before
			// completing the returned Async.
			_settings.TweenContainer.DOLocalMoveX(500f, 0.2f)
				.SetEase(Ease.OutCirc)
				.OnComplete(() => _taskProcessor.WaitForNextFrame(1).Wait(() => dismissAsync.Complete()));

			return dismissAsync;
		}

		public void SetEntry(NotificationHUDEntryInformation entryInfo, bool setAsLastSibling)
		{
			_entryInfo = entryInfo;

			SetupGlow();

			((UnityTransform)GetButton()).MonoTransform.localScale = Vector3.one;

			// Only the button for this entry's type stays active, since a pooled widget may still
			// show another type's button from earlier use.
			foreach (NotificationHUDEntryType type in EnumUtility<NotificationHUDEntryType>.Values)
				((UnityTransform)GetButton(type)).Active = _entryInfo.Type == type;

			// -1 means no round. Otherwise the text and RoundNumber + 1 go into the localized
			// round template, so round 0 is shown as 1.
			if (_entryInfo.RoundNumber != -1)
			{
				var roundArgument = new TextArgumentPair<string, int>(_entryInfo.Text, _entryInfo.RoundNumber + 1);
				_settings.InformationText.Text = _localizationHandler.GetText("Adventure/NotificationHUD/RoundIdentifier", new object[] { roundArgument });
			}
			else
			{
				_settings.InformationText.Text = _entryInfo.Text;
			}

			// Fresh notifications go to the top as first sibling; refills after a dismissal go to
			// the bottom.
			if (setAsLastSibling)
				_settings.Container.transform.SetAsLastSibling();
			else
				_settings.Container.transform.SetAsFirstSibling();

			_settings.TextContainer.anchoredPosition = new Vector2(0f, 0f);
			_settings.Follower.DoFollow = false;

			// DOKill(true) completes tweens left over from earlier use of this pooled widget
			// before the values below are reset.
			_settings.CanvasGroup.DOKill(true);
			_settings.TweenContainer.DOKill(true);

			_settings.TextCanvasGroup.alpha = 1f;
			_settings.Decoration.alpha = 0f;
			_settings.TweenContainer.anchoredPosition = Vector2.zero;

			// The intro runs only for entries never shown and not placed last. The widget drops
			// from 400 units above while fading in over 0.3 s, then starts following, fades its
			// decoration in and slides the text left by its own width. Unless ForceVisible is set,
			// the text then fades out after a 2 s delay.
			if (!_entryInfo.HasBeenShown && !setAsLastSibling)
			{
				_settings.TweenContainer.anchoredPosition = Vector2.up * 400f;
				_settings.CanvasGroup.alpha = 0f;
				_settings.CanvasGroup.DOFade(1f, 0.3f);

				_settings.TweenContainer.DOLocalMoveY(0f, 0.3f)
					.SetEase(Ease.OutCirc)
					.OnComplete(() =>
					{
						_settings.Follower.DoFollow = true;
						_settings.Decoration.DOFade(1f, 0.3f);

						_settings.TextContainer.DOAnchorPosX(-_settings.TextContainer.rect.width, 0.3f)
							.SetEase(Ease.OutCirc)
							.OnComplete(() =>
							{
								if (!entryInfo.ForceVisible)
									_settings.TextCanvasGroup.DOFade(0f, 0.3f).SetDelay(2f);
							});
					});
			}
			else
			{
				// Without an intro the widget appears at full alpha, and following starts only
				// after the end of the current frame.
				_settings.CanvasGroup.alpha = 1f;
				_settings.Decoration.alpha = 1f;
				_taskProcessor.Process(DelayFollowRoutine());
			}

			PlaySound();
		}

		private void SetupGlow()
		{
			// Glow shows for Important, BeaconOpponent and Negative. Other types hide both images
			// and leave their colors unchanged.
			bool showGlow = _entryInfo.Type == NotificationHUDEntryType.Important
				|| _entryInfo.Type == NotificationHUDEntryType.BeaconOpponent
				|| _entryInfo.Type == NotificationHUDEntryType.Negative;

			_settings.GlowImage.gameObject.SetActive(showGlow);
			_settings.SecondaryGlowImage.gameObject.SetActive(showGlow);

			if (_entryInfo.Type == NotificationHUDEntryType.Important)
			{
				Color importantColor = _settings.ImportantColor;
				_settings.GlowImage.color = importantColor;
				// Color is a struct, so lowering alpha here gives the secondary glow alpha 0.2
				// while the primary keeps the full color.
				importantColor.a = 0.2f;
				_settings.SecondaryGlowImage.color = importantColor;
				return;
			}

			if (_entryInfo.Type == NotificationHUDEntryType.Negative || _entryInfo.Type == NotificationHUDEntryType.BeaconOpponent)
			{
				Color negativeColor = _settings.NegativeColor;
				_settings.GlowImage.color = negativeColor;
				negativeColor.a = 0.2f;
				_settings.SecondaryGlowImage.color = negativeColor;
			}
		}

		private void PlaySound()
		{
			// The event name is the prefix plus the enum name, e.g. Important gives
			// Adventure_NotificationImportant.
			_soundManager.PostEvent("Adventure_Notification" + _entryInfo.Type.ToString());
		}

		private UIButton GetButton()
		{
			return GetButton(_entryInfo.Type);
		}

		private UIButton GetButton(NotificationHUDEntryType type)
		{
			switch (type)
			{
				case NotificationHUDEntryType.Information:
					return _settings.InformationButton;
				case NotificationHUDEntryType.Positive:
					return _settings.PositiveButton;
				case NotificationHUDEntryType.Negative:
					return _settings.NegativeButton;
				case NotificationHUDEntryType.Important:
					return _settings.ImportantButton;
				case NotificationHUDEntryType.Beacon:
					return _settings.BeaconButton;
				case NotificationHUDEntryType.BeaconOpponent:
					return _settings.BeaconOpponentButton;
				default:
					// Initialize, Dispose and SetEntry iterate every enum value, so any type
					// without a button mapping throws here.
					throw new ArgumentOutOfRangeException();
			}
		}

		private IEnumerator DelayFollowRoutine()
		{
			yield return new WaitForEndOfFrame();
			_settings.Follower.DoFollow = true;
		}

		public void Initialize()
		{
			foreach (NotificationHUDEntryType type in EnumUtility<NotificationHUDEntryType>.Values)
			{
				UIButton button = GetButton(type);
				button.OnClicked += HandleEntryLeftClicked;
				button.OnRightClicked += HandleEntryRightClicked;
				button.OnHoverEnter += HandleHoverEnter;
				button.OnHoverExit += HandleHoverExit;

				// The proxy is added if missing so that gamepad select, deselect and submit reach
				// this entry.
				UISelectionProxy proxy = button.gameObject.AddComponentIfMissing<UISelectionProxy>();
				proxy.OnSelect += OnButtonSelected;
				proxy.OnDeselect += OnButtonDeselected;
				proxy.OnSubmit += OnButtonSubmit;
			}
		}

		public void Dispose()
		{
			foreach (NotificationHUDEntryType type in EnumUtility<NotificationHUDEntryType>.Values)
			{
				UIButton button = GetButton(type);
				button.OnClicked -= HandleEntryLeftClicked;
				button.OnRightClicked -= HandleEntryRightClicked;
				button.OnHoverEnter -= HandleHoverEnter;
				button.OnHoverExit -= HandleHoverExit;

				UISelectionProxy proxy = button.gameObject.GetComponent<UISelectionProxy>();
				if (proxy != null)
				{
					proxy.OnSelect -= OnButtonSelected;
					proxy.OnDeselect -= OnButtonDeselected;
					proxy.OnSubmit -= OnButtonSubmit;
				}
			}
		}

		private void OnButtonSelected(UISelectionProxy proxy, BaseEventData eventData)
		{
			OnButtonSelectionChanged(proxy.GetComponent<UIButton>(), true);
		}

		private void OnButtonDeselected(UISelectionProxy proxy, BaseEventData eventData)
		{
			OnButtonSelectionChanged(proxy.GetComponent<UIButton>(), false);
		}

		private void OnButtonSelectionChanged(UIButton button, bool selected)
		{
			// Only gaining selection notifies the HUD through OnSelected.
			_selected = selected;
			RefreshShowText();

			if (_selected)
				OnSelected?.Invoke();
		}

		private void HandleHoverEnter(IUIButton button)
		{
			_hovered = true;
			RefreshShowText();
		}

		private void HandleHoverExit(IUIButton button)
		{
			_hovered = false;
			RefreshShowText();
		}

		private void RefreshShowText()
		{
			// The label shows while hovered, or while selected in gamepad mode. Running tweens are
			// completed first so the slide restarts from 0 over 0.15 s. Otherwise the label fades
			// out over 0.2 s.
			if ((_selected && _inputManager.CurrentInputMode == InputMode.Gamepad) || _hovered)
			{
				_settings.TextContainer.DOKill(true);
				_settings.TextCanvasGroup.DOKill(true);

				_settings.TextCanvasGroup.alpha = 1f;
				_settings.TextContainer.anchoredPosition = new Vector2(0f, 0f);
				_settings.TextContainer.DOAnchorPosX(-_settings.TextContainer.rect.width, 0.15f).SetEase(Ease.OutCirc);
				return;
			}

			_settings.TextCanvasGroup.DOFade(0f, 0.2f);
		}

		private void HandleEntryRightClicked()
		{
			// Right-click dismisses in every input mode.
			OnDismissed.SafeInvoke(_entryInfo);
		}

		private void HandleEntryLeftClicked()
		{
			// Left-click asks for more information only outside gamepad mode; gamepads dismiss
			// through submit instead.
			if (_inputManager.CurrentInputMode != InputMode.Gamepad)
				OnMoreInformation.SafeInvoke(_entryInfo);
		}

		private void OnButtonSubmit(UISelectionProxy proxy, BaseEventData eventData)
		{
			// Submit dismisses only in gamepad mode. If focus is still on this button, it then
			// moves to the nearest selectable above so it does not stay on the dismissed entry.
			if (_inputManager.CurrentInputMode != InputMode.Gamepad)
				return;

			OnDismissed.SafeInvoke(_entryInfo);

			UIButton button = GetButton();
			if (EventSystem.current.currentSelectedGameObject == button.gameObject)
			{
				Selectable nextSelectable = button.GetSelectable().FindSelectable(Vector3.up);
				if (nextSelectable != null)
					EventSystem.current.SetSelectedGameObject(nextSelectable.gameObject);
			}
		}

		[Serializable]
		public class Settings
		{
			public GameObject Container;
			public UIButton PositiveButton;
			public CanvasGroup CanvasGroup;
			/// <summary>
			/// Moved by the intro and dismiss tweens and reset to zero on each SetEntry.
			/// </summary>
			public RectTransform TweenContainer;
			public UIButton NegativeButton;
			public UIButton InformationButton;
			public UIButton ImportantButton;
			public UIButton BeaconButton;
			public UIButton BeaconOpponentButton;
			public SmoothFollowParent Follower;
			public RectTransform TextContainer;
			public CanvasGroup TextCanvasGroup;
			public UITextMesh InformationText;
			public CanvasGroup Decoration;
			public Image GlowImage;
			public Image SecondaryGlowImage;
			public Color ImportantColor;
			public Color NegativeColor;
		}
	}
}
