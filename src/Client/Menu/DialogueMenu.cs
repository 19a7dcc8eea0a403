/*
 * Runs the dialogue window. ShowDialogue first resolves persona data for each distinct speaker,
 * then points the camera at them. After that, a state machine ticked every frame moves from
 * fade-in, to typing each entry's text, to waiting for a click, and finally back to None. Mouse
 * clicks and the confirm and exit-menu actions all go to HandlePrimaryClicked, which either skips
 * the typing or advances to the next entry. If a dialogue is still running when ShowDialogue is
 * called, the new one is chained onto its pending Async so they play in sequence. Tweens started
 * when a state is entered are collected in _activeTweens and forced to finish when that state is
 * left.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Fennelia.Localization;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.UI;
using SongsOfConquest.Client.GameLocation;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.InputManagement.Screen;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Animation;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Dialogue;
using SongsOfConquest.Common.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
	/// <summary>
	/// Zenject calls Initialize once after construction, Tick every frame and Dispose on teardown.
	/// Tick only forwards to the state machine.
	/// </summary>
	public class DialogueMenu : IDialogueMenu, IInitializable, IDisposable, ITickable
	{
		/// <summary>
		/// Inspector-assigned scene references and sound event names. The key strings are posted
		/// as-is to the sound manager.
		/// </summary>
		[Serializable]
		public class Settings
		{
			public UITransform Container;

			public UITextMesh NameText;

			public UITextMesh DialogueText;

			public UITransform LeftPortraitContainer;

			public UITransform LeftPortraitBorder;

			public UITransform RightPortraitContainer;

			public UITransform RightPortraitBorder;

			public UIImage LeftPortraitImage;

			public UITransform LeftPortraitPrefabContainer;

			public UIImage LeftPortraitImageWithMask;

			public UIImage RightPortraitImage;

			public UITransform RightPortraitPrefabContainer;

			public UIImage RightPortraitImageWithMask;

			public Image UIBlockerImage;

			public Image ContinueIcon;

			[Header("Canvas Groups")]
			public CanvasGroup WindowCanvasGroup;

			public CanvasGroup BackgroundCanvasGroup;

			public CanvasGroup PortraitCanvasGroup;

			public CanvasGroup NameCanvasGroup;

			public CanvasGroup DialogueCanvasGroup;

			public CanvasGroup ClickToContinueCanvasGroup;

			[Header("Team Color")]
			public UIImage[] TeamColorObjects;

			[Header("Overlays")]
			public CanvasGroup GhostOverlay;

			[Header("SoundKeys")]
			public string DialogueStartKey = "Adventure_DialogueStart";

			public string DialogueEndKey = "Adventure_DialogueEnd";

			public string DialogueConversantChangedKey = "Adventure_DialogueConversantChanged";

			public string DialogueSkipClickedKey = "Adventure_DialogueSkipClicked";

			public string DialogueContinueClickedKey = "Adventure_DialogueContinueClicked";

			public DialogueTypingSounds TypingSounds = new DialogueTypingSounds();
		}

		/// <summary>
		/// Start and end sound keys for one typing style. TypeText skips any key that is null or
		/// empty, so a blank key silences that edge of the typing.
		/// </summary>
		[Serializable]
		public class DialogueTypingSounds
		{
			[Serializable]
			public class Entry
			{
				public string StartKey = "Adventure_DialogueTypingStart";

				public string EndKey = "Adventure_DialogueTypingEnd";
			}

			public Entry Default;

			public Entry Ghostly;

			public Entry Rats;
		}

		/// <summary>
		/// Per-speaker data built by RetrieveConversants and keyed by the entry's UniqueIdentifier.
		/// ConversantIndex decides which side the portrait appears on.
		/// </summary>
		public class PersonaInformation
		{
			public int ConversantIndex;

			public string Name;

			public IDynamicPortraitLoader PortraitLoader;

			public Color Color;

			public int ColorIndex;

			public Vector3 WorldPosition;
		}

		private enum State
		{
			None,
			TypingText,
			WaitingForInput,
			FadeInWindow,
			FadeOutWindow
		}

		private Settings _settings;

		private IAsyncTaskProcessor _taskProcessor;

		private DialogueDefinition _currentDialogue;

		/// <summary>
		/// Starts at -1 for each dialogue, so the first StartNextEntry call lands on entry 0.
		/// </summary>
		private int _currentEntryIndex;

		private IInputManager _inputManager;

		private readonly IMenuIconFactory _menuIconFactory;

		private ISoundManager _soundManager;

		private IDialoguePersonaManager _personaManager;

		private IDialogueCameraManager _cameraManager;

		private ILocalizationHandler _localization;

		private readonly IWielderLookup _wielderLookup;

		/// <summary>
		/// Completion handle of the dialogue on screen. It is set to null when the last entry is
		/// passed, and HandleNoneEnter checks that null to decide whether to release the UI
		/// blocker.
		/// </summary>
		private Async _async;

		private CommanderReference _currentCommanderReference;

		private IEventController _voiceOverController;

		private StateMachine<State> _stateMachine = new StateMachine<State>();

		/// <summary>
		/// Holds the Person value of the last shown entry cast to int, not a conversant index. The
		/// value -1 means no entry has been shown yet, so the first speaker plays no change sound.
		/// </summary>
		private int _previousConversant = -1;

		/// <summary>
		/// Fades and loops started on entering a state. The state's exit handler completes them so
		/// their final alpha is reached even when a state is left early.
		/// </summary>
		private List<TweenerCore<float, float, FloatOptions>> _activeTweens = new List<TweenerCore<float, float, FloatOptions>>();

		/// <summary>
		/// Filled by RetrieveConversants before the window opens. Later code indexes it directly by
		/// UniqueIdentifier, so every entry's identifier must be present by then.
		/// </summary>
		private Dictionary<string, PersonaInformation> _activeConversants = new Dictionary<string, PersonaInformation>();

		[Inject]
		public DialogueMenu(Settings settings, IAsyncTaskProcessor taskProcessor, IInputManager inputManager, IMenuIconFactory menuIconFactory, ISoundManager soundManager, IDialoguePersonaManager personaManager, IDialogueCameraManager cameraManager, ILocalizationHandler localization, IWielderLookup wielderLookup)
		{
			_settings = settings;
			_taskProcessor = taskProcessor;
			_inputManager = inputManager;
			_menuIconFactory = menuIconFactory;
			_soundManager = soundManager;
			_personaManager = personaManager;
			_cameraManager = cameraManager;
			_localization = localization;
			_wielderLookup = wielderLookup;
		}

		public void Initialize()
		{
			_inputManager.OnControlsChanged += HandleControlsChanged;
			// Called once here so the continue icon matches the current input device before any
			// change event fires.
			HandleControlsChanged();
			// The None, TypingText and FadeIn states complete their tweens on exit.
			// WaitingForInput uses ExitWaitForInput, which also starts fading the ghost overlay
			// out.
			_stateMachine.RegisterState(State.None, HandleNoneEnter, null, CompleteActiveTweens);
			_stateMachine.RegisterState(State.TypingText, HandleTypingTextEnter, null, CompleteActiveTweens);
			_stateMachine.RegisterState(State.WaitingForInput, HandleWaitForInputEnter, null, ExitWaitForInput);
			_stateMachine.RegisterState(State.FadeInWindow, HandleFadeInWindowEnter, null, CompleteActiveTweens);
			_stateMachine.RegisterState(State.FadeOutWindow, HandleFadeOutWindowEnter, null, CompleteActiveTweens);
			_stateMachine.ChangeState(State.None);
			_settings.GhostOverlay.gameObject.SetActive(value: false);
		}

		public void Dispose()
		{
			_inputManager.OnControlsChanged -= HandleControlsChanged;
		}

		public void Tick()
		{
			_stateMachine.Update();
		}

		public Async ShowDialogue(DialogueDefinition definition, DialogueInteractionPayload interactionPayload, CommanderReference InteractingCommanderReference)
		{
			Async waitAsync = new Async();
			// The blocker is enabled before any branch, so input under the window is blocked even
			// while a queued dialogue waits its turn.
			_settings.UIBlockerImage.enabled = true;
			Async async = _async;
			if (async != null && !async.IsCompleted)
			{
				// Waits for the current dialogue to finish, then runs this request again. This
				// caller's handle completes only when that nested dialogue ends, so several queued
				// calls play one after another.
				_async.Then(delegate
				{
					ShowDialogue(definition, interactionPayload, InteractingCommanderReference).Wait(delegate
					{
						waitAsync.Complete();
					});
				});
			}
			else if (_stateMachine.CurrentStateType == State.None)
			{
				// Clicks, confirm and exit-menu all advance the dialogue. The screen click handler
				// is removed in StartNextEntry when the dialogue ends.
				_inputManager.Screen.Primary.OnClick += HandlePrimaryClicked;
				_inputManager.AddInputCallback(InputLevel.InteractionMenu, InputActions.UI.ExitMenu, HandlePrimaryClicked);
				_inputManager.AddInputCallback(InputLevel.InteractionMenu, InputActions.UI.Confirm, HandlePrimaryClicked);
				_async = waitAsync;
				_currentEntryIndex = -1;
				_currentDialogue = definition;
				_settings.NameText.Text = string.Empty;
				_settings.DialogueText.Text = string.Empty;
				_settings.ClickToContinueCanvasGroup.alpha = 0f;
				_settings.NameCanvasGroup.alpha = 1f;
				_settings.DialogueCanvasGroup.alpha = 1f;
				_settings.PortraitCanvasGroup.alpha = 1f;
				_previousConversant = -1;
				_currentCommanderReference = InteractingCommanderReference;
				// The window fades in only after every persona lookup has finished, because later
				// steps read _activeConversants by identifier.
				RetrieveConversants(_currentDialogue, interactionPayload).Wait(delegate
				{
					_soundManager.PostEvent(_settings.DialogueStartKey);
					PersonaInformation activeConversant = null;
					// For a dialogue with no entries, the camera gets a null active conversant.
					// The fade-in's StartNextEntry then ends the dialogue at once.
					if (_currentDialogue.Entries.Count > 0)
					{
						activeConversant = _activeConversants[_currentDialogue.Entries[0].UniqueIdentifier];
					}
					_cameraManager.InitializeTargets(_activeConversants.Values.ToArray(), activeConversant, interactionPayload.InteractingCommanderId);
					_stateMachine.ChangeState(State.FadeInWindow);
				});
			}
			else
			{
				// Reached when a state other than None is active but no pending handle exists. The
				// request is dropped and an already completed handle is returned.
				waitAsync.Complete();
			}
			return waitAsync;
		}

		private void HandlePrimaryClicked()
		{
			// Clicks are ignored unless the interaction-menu input level has focus.
			if (_inputManager.CurrentInputLevel != InputLevel.InteractionMenu)
			{
				return;
			}
			switch (_stateMachine.CurrentStateType)
			{
			// Skipping moves to WaitingForInput. TypeText's loop sees the state change, stops, and
			// shows the whole text. Clicks in None or during the fade-in do nothing.
			case State.TypingText:
				_stateMachine.ChangeState(State.WaitingForInput);
				_soundManager.PostEvent(_settings.DialogueSkipClickedKey);
				break;
			case State.WaitingForInput:
				_soundManager.PostEvent(_settings.DialogueContinueClickedKey);
				StartNextEntry();
				break;
			}
		}

		private void StopVoiceOvers()
		{
			if (_voiceOverController != null)
			{
				_voiceOverController.Stop();
				_voiceOverController = null;
			}
		}

		private void StartNextEntry()
		{
			// Example with 3 entries: calls set the index to 0, 1 and 2, entering TypingText each
			// time. The fourth call makes it 3, which is not below Count, so the dialogue ends.
			_currentEntryIndex++;
			if (_currentEntryIndex < _currentDialogue.Entries.Count)
			{
				_stateMachine.ChangeState(State.TypingText);
				return;
			}
			StopVoiceOvers();
			_soundManager.PostEvent(_settings.DialogueEndKey);
			_inputManager.Unregister(this);
			_inputManager.Screen.Primary.OnClick -= HandlePrimaryClicked;
			// _async is cleared before entering None, so HandleNoneEnter's next-frame check can
			// release the blocker. The old handle is completed last, after the state is already
			// None. A chained ShowDialogue in its callback therefore takes the fresh-start branch
			// and sets a new _async, which keeps the blocker on.
			Async async = _async;
			_async = null;
			_cameraManager.Hide();
			_stateMachine.ChangeState(State.None);
			async?.Complete();
		}

		private void HandleNoneEnter()
		{
			_settings.Container.Active = false;
			// The blocker stays enabled for one more frame, so the click that closed the dialogue
			// does not reach the map underneath; a dialogue queued behind it keeps it.
			_taskProcessor.WaitForNextFrame(1).Wait(delegate
			{
				if (_async == null)
				{
					_settings.UIBlockerImage.enabled = false;
				}
			});
		}

		private void HandleFadeInWindowEnter()
		{
			_settings.Container.Active = true;
			_settings.WindowCanvasGroup.alpha = 1f;
			_settings.BackgroundCanvasGroup.alpha = 0f;
			_settings.PortraitCanvasGroup.alpha = 0f;
			// The first speaker's name and portrait are set up here so they fade in together with
			// the portrait group.
			if (_currentDialogue.Entries.Count > 0)
			{
				DialogueDefinitionEntry entry = _currentDialogue.Entries[0];
				PersonaInformation conversant = _activeConversants[entry.UniqueIdentifier];
				InitializeConversant(entry, conversant);
			}
			// The background fades in over 0.5 seconds and the portraits over 0.75 seconds. Only
			// the background fade's completion advances to the first entry.
			TweenerCore<float, float, FloatOptions> backgroundFade = _settings.BackgroundCanvasGroup.DOFade(1f, 0.5f);
			_activeTweens.Add(backgroundFade);
			TweenerCore<float, float, FloatOptions> portraitFade = _settings.PortraitCanvasGroup.DOFade(1f, 0.75f);
			_activeTweens.Add(portraitFade);
			backgroundFade.OnComplete(delegate
			{
				// The state check keeps a late completion from calling StartNextEntry once
				// FadeInWindow has been left. One example is the forced completion when the state
				// exits.
				if (_stateMachine.CurrentStateType == State.FadeInWindow)
				{
					StartNextEntry();
				}
			});
		}

		private void HandleFadeOutWindowEnter()
		{
			TweenerCore<float, float, FloatOptions> windowFade = _settings.WindowCanvasGroup.DOFade(0f, 0.5f);
			_activeTweens.Add(windowFade);
			windowFade.OnComplete(delegate
			{
				_stateMachine.ChangeState(State.None);
			});
		}

		private void HandleTypingTextEnter()
		{
			_settings.ClickToContinueCanvasGroup.alpha = 0f;
			_settings.Container.Active = true;
			DialogueDefinitionEntry entry = _currentDialogue.Entries[_currentEntryIndex];
			PersonaInformation conversant = _activeConversants[entry.UniqueIdentifier];
			InitializeConversant(entry, conversant);
			_cameraManager.Show(conversant, entry);
			// The shown text comes from the interacting commander's text lookup for the entry's
			// message, not directly from the localization handler.
			string entryText = _wielderLookup.Get(_currentCommanderReference).TryGetCommanderText(entry.Message, _localization);
			string bestSoundKey = SoundUtilities.GetBestSoundKey(entry.SoundKey, entry.Message);
			DialogueTypingSoundType entryTypingSound = GetEntryTypingSound(entry);
			// The ghost overlay's fade-in is not added to _activeTweens, so leaving the state does
			// not force it to finish.
			if (entryTypingSound == DialogueTypingSoundType.Ghostly)
			{
				_settings.GhostOverlay.gameObject.SetActive(value: true);
				_settings.GhostOverlay.alpha = 0f;
				_settings.GhostOverlay.DOFade(1f, 0.5f);
			}
			else
			{
				_settings.GhostOverlay.gameObject.SetActive(value: false);
			}
			// Runs TypeText as a coroutine. Its callback only changes state if typing was not
			// already skipped, because a skip has already moved the state to WaitingForInput.
			_taskProcessor.Process(TypeText(entryText, bestSoundKey, entryTypingSound, delegate
			{
				if (_stateMachine.CurrentStateType == State.TypingText)
				{
					_stateMachine.ChangeState(State.WaitingForInput);
				}
			}));
		}

		private DialogueTypingSoundType GetEntryTypingSound(DialogueDefinitionEntry entry)
		{
			// Ghost personas get the Ghostly typing set and every other persona gets Base.
			DialogueTypingSoundType result = DialogueTypingSoundType.Base;
			if (IsPersonGhost(entry.Person))
			{
				result = DialogueTypingSoundType.Ghostly;
			}
			return result;
		}

		private bool IsPersonGhost(PersonaTypes persona)
		{
			if (persona == PersonaTypes.Ghost || persona == PersonaTypes.GhostLeader || persona == PersonaTypes.GhostKing)
			{
				return true;
			}
			return false;
		}

		private void HandleWaitForInputEnter()
		{
			_settings.ClickToContinueCanvasGroup.alpha = 0f;
			// A loop count of -1 with Yoyo makes the prompt pulse between 0 and 1 until the state
			// exits and CompleteActiveTweens stops it.
			TweenerCore<float, float, FloatOptions> clickToContinueFade = _settings.ClickToContinueCanvasGroup.DOFade(1f, 0.5f).SetLoops(-1, LoopType.Yoyo);
			_activeTweens.Add(clickToContinueFade);
		}

		private void ExitWaitForInput()
		{
			CompleteActiveTweens();
			// When the overlay is active, it fades out over 0.75 seconds and is deactivated only
			// after that fade ends.
			if (_settings.GhostOverlay.gameObject.activeSelf)
			{
				Tween obj = _settings.GhostOverlay.DOFade(0f, 0.75f);
				obj.onComplete += delegate
				{
					_settings.GhostOverlay.gameObject.SetActive(value: false);
				};
			}
		}

		private void CompleteActiveTweens()
		{
			foreach (TweenerCore<float, float, FloatOptions> activeTween in _activeTweens)
			{
				// Null, inactive or already finished tweens are skipped. Kill with complete set to
				// true jumps a running tween to its end value before removing it.
				if (activeTween != null && activeTween.active && !activeTween.IsComplete())
				{
					activeTween.Kill(complete: true);
				}
			}
			// Cleared after the loop so the next state starts with an empty list.
			_activeTweens.Clear();
		}

		private static void TryLoadPortrait(PersonaInformation conversant, UIImage image, UITransform prefabContainer, UIImage imageWithMask, UITransform border)
		{
			// Both images are cleared and prefab children destroyed before loading, so a previous
			// speaker's portrait never shows under the new one. A conversant without a loader
			// leaves the slot empty.
			image.Sprite = null;
			image.Active = false;
			imageWithMask.Sprite = null;
			imageWithMask.Active = false;
			prefabContainer.DestroyAllChildren();
			if (conversant.PortraitLoader == null)
			{
				return;
			}
			switch (conversant.PortraitLoader.Type)
			{
			case DynamicPortraitLoaderType.Commander:
				border.Active = true;
				// Commander and Sprite loaders fill the plain image the same way. MapEntity fills
				// the masked image using the returned pivot and scale. Troop spawns its animator
				// into the prefab container and hides the border.
				conversant.PortraitLoader.LoadCommander().Wait(delegate(Sprite x)
				{
					image.Active = true;
					image.Sprite = x;
					CommanderHUDPortrait.SetupLargePortrait(image.GetImage());
					image.LocalPosition = new Vector2(0f, 11f);
				});
				break;
			case DynamicPortraitLoaderType.Troop:
				border.Active = false;
				conversant.PortraitLoader.LoadTroop(prefabContainer.MonoTransform, wielderIndependent: false).Wait(delegate(UISpriteAnimator animator)
				{
				});
				break;
			case DynamicPortraitLoaderType.MapEntity:
				border.Active = true;
				conversant.PortraitLoader.LoadMapEntity().Wait(delegate(MapEntityPortrait x)
				{
					imageWithMask.Active = true;
					imageWithMask.Sprite = x.sprite;
					imageWithMask.Pivot = x.pivot;
					imageWithMask.Scale = Vector3.one * x.scale;
				});
				break;
			case DynamicPortraitLoaderType.Sprite:
				border.Active = true;
				conversant.PortraitLoader.LoadSprite().Wait(delegate(Sprite x)
				{
					image.Active = true;
					image.Sprite = x;
					CommanderHUDPortrait.SetupLargePortrait(image.GetImage());
					image.LocalPosition = new Vector2(0f, 11f);
				});
				break;
			default:
				// Any loader type not handled above throws instead of showing an empty portrait.
				throw new NotImplementedException($"Missing implementation for {conversant.PortraitLoader.Type}");
			}
		}

		private void InitializeConversant(DialogueDefinitionEntry entry, PersonaInformation conversant)
		{
			// Even indices use the left slot and odd ones the right. For example, conversants 0
			// and 2 share the left side and 1 takes the right.
			bool isLeftSide = conversant.ConversantIndex % 2 == 0;
			_settings.NameText.Text = GetHeaderText(entry, conversant);
			_settings.NameText.color = conversant.Color;
			_settings.LeftPortraitContainer.Active = isLeftSide && conversant.PortraitLoader != null;
			_settings.RightPortraitContainer.Active = !isLeftSide && conversant.PortraitLoader != null;
			if (isLeftSide)
			{
				TryLoadPortrait(conversant, _settings.LeftPortraitImage, _settings.LeftPortraitPrefabContainer, _settings.LeftPortraitImageWithMask, _settings.LeftPortraitBorder);
			}
			else
			{
				TryLoadPortrait(conversant, _settings.RightPortraitImage, _settings.RightPortraitPrefabContainer, _settings.RightPortraitImageWithMask, _settings.RightPortraitBorder);
			}
			UIImage[] teamColorObjects = _settings.TeamColorObjects;
			foreach (UIImage image in teamColorObjects)
			{
				// Only the conversant's RGB is applied. Each image keeps its own alpha.
				image.SpriteColor = new Color(conversant.Color.r, conversant.Color.g, conversant.Color.b, image.SpriteColor.a);
			}
			TeamColorController teamColorController = _settings.Container.gameObject.GetComponent<TeamColorController>();
			if (teamColorController != null)
			{
				// The neutral team colour is passed to the controller as -1. Every other index is
				// passed through unchanged.
				int colorIndex = ((conversant.ColorIndex == TeamColor.Neutral.GetTeamColorIndex()) ? (-1) : conversant.ColorIndex);
				teamColorController.Color = colorIndex;
			}
			// The change sound plays only when consecutive entries have different Person values.
			if (_previousConversant != -1 && _previousConversant != (int)entry.Person)
			{
				_soundManager.PostEvent(_settings.DialogueConversantChangedKey);
			}
			_previousConversant = (int)entry.Person;
		}

		private string GetHeaderText(DialogueDefinitionEntry entry, PersonaInformation conversant)
		{
			switch (entry.HeaderType)
			{
			case DialogueHeaderType.Outcome:
				// Outcome headers localize the Header key, fall back to the key itself, and
				// replace the {name} token with the conversant's name.
				return _localization.TryGetText(entry.Header, entry.Header).Replace("{name}", conversant.Name);
			case DialogueHeaderType.NoName:
				return string.Empty;
			default:
				return conversant.Name;
			}
		}

		private IEnumerator TypeText(string text, string soundKey, DialogueTypingSoundType typingSoundType, Action completeHandler)
		{
			// Any voice-over still playing is stopped before the next entry's voice-over is
			// posted, so two lines never overlap.
			StopVoiceOvers();
			if (!string.IsNullOrEmpty(soundKey))
			{
				_voiceOverController = _soundManager.PostEvent(soundKey);
			}
			// The full text is set first and then hidden by maxVisibleCharacters. The reveal only
			// changes how many characters are visible.
			_settings.DialogueText.Text = text;
			_settings.DialogueText.maxVisibleCharacters = 0;
			DialogueTypingSounds.Entry typingSound = GetTypingSounds(typingSoundType);
			if (!string.IsNullOrEmpty(typingSound.StartKey))
			{
				_soundManager.PostEvent(typingSound.StartKey);
			}
			float visibleLetters = 0f;
			while (visibleLetters < (float)text.Length && _stateMachine.CurrentStateType == State.TypingText)
			{
				// Reveals about 43 characters per second of frame time. For example, an
				// 86-character line is fully shown after roughly 2 seconds.
				visibleLetters += Time.deltaTime * 43f;
				int lastDisplayedChar = Mathf.FloorToInt(visibleLetters);
				_settings.DialogueText.maxVisibleCharacters = lastDisplayedChar;
				yield return new WaitForFixedUpdate();
			}
			// The end sound, full reveal and completion callback also run when the loop stopped
			// early because the state changed.
			if (!string.IsNullOrEmpty(typingSound.EndKey))
			{
				_soundManager.PostEvent(typingSound.EndKey);
			}
			_settings.DialogueText.maxVisibleCharacters = text.Length;
			completeHandler?.Invoke();
		}

		private DialogueTypingSounds.Entry GetTypingSounds(DialogueTypingSoundType typingSoundType)
		{
			DialogueTypingSounds.Entry result;
			switch (typingSoundType)
			{
			case DialogueTypingSoundType.Base:
				result = _settings.TypingSounds.Default;
				break;
			// Default maps to an entry with empty keys, so TypeText posts no typing sounds for it.
			case DialogueTypingSoundType.Default:
				result = new DialogueTypingSounds.Entry
				{
					StartKey = string.Empty,
					EndKey = string.Empty
				};
				break;
			case DialogueTypingSoundType.Ghostly:
				result = _settings.TypingSounds.Ghostly;
				break;
			case DialogueTypingSoundType.Rats:
				result = _settings.TypingSounds.Rats;
				break;
			default:
				throw new ArgumentOutOfRangeException("typingSoundType", typingSoundType, null);
			}
			return result;
		}

		private Async RetrieveConversants(DialogueDefinition dialogue, DialogueInteractionPayload interactionPayload)
		{
			Async async = new Async();
			_activeConversants.Clear();
			// Incremented inside each lookup's callback, so ConversantIndex follows the order in
			// which lookups finish rather than the entry order.
			int conversantId = 0;
			List<Async> list = new List<Async>();
			HashSet<string> requested = new HashSet<string>();
			using (List<DialogueDefinitionEntry>.Enumerator enumerator = dialogue.Entries.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					DialogueDefinitionEntry entry = enumerator.Current;
					// Each UniqueIdentifier is requested once. Later entries with the same
					// identifier reuse that speaker.
					if (!requested.Add(entry.UniqueIdentifier))
					{
						continue;
					}
					Async tinyAsync = new Async();
					list.Add(tinyAsync);
					_personaManager.GetPersonaInformation(interactionPayload, entry).Wait(delegate(PersonaInformationPayload persona)
					{
						_activeConversants.Add(entry.UniqueIdentifier, new PersonaInformation
						{
							ConversantIndex = conversantId,
							Name = persona.Name,
							Color = persona.Color,
							ColorIndex = persona.ColorIndex,
							PortraitLoader = persona.Portrait,
							WorldPosition = persona.WorldPosition
						});
						conversantId++;
						tinyAsync.Complete();
					});
				}
			}
			// The returned handle completes once every per-speaker lookup has completed.
			Async.WaitMultiple(list, delegate
			{
				async.Complete();
			});
			return async;
		}

		private void HandleControlsChanged()
		{
			// Loads the click-or-confirm icon for the current input device and puts it on the
			// continue prompt.
			_menuIconFactory.GetInputIcon(InputType.LeftMouseClickOrConfirm).Wait(delegate(Sprite sprite)
			{
				_settings.ContinueIcon.sprite = sprite;
			});
		}
	}
}
