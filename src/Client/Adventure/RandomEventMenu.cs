/*
 * Shows a modal popup when a random event happens and returns an Async that stays pending until
 * the player dismisses it. Open resolves the event definition from the result and builds the
 * header, an optional chain name, and a description. The description is followed by reward lines,
 * penalty lines and a recipient line. Open registers the Async with the command waiter so queued
 * commands hold until Hide completes it. Hide can be triggered by the confirm button, the blocker,
 * or the modal exit, cancel and confirm inputs. Initialize must run first to wire the buttons, and
 * Dispose removes those handlers and the input registration.
 */
using System;
using DG.Tweening;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Rewards;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
	public class RandomEventMenu : IRandomEventMenu, IInitializable, IDisposable
	{
		/// <summary>
		/// Scene references for the popup, assigned through serialization and passed in by the
		/// injector.
		/// </summary>
		[Serializable]
		public class Settings
		{
			public UnityEngine.GameObject TopGameObject;
			public UnityEngine.CanvasGroup ContainerCanvasGroup;
			public UITextMesh HeaderText;
			public UITextMesh DescriptionText;
			public UITextMesh ChainNameText;
			public UIButton ConfirmButton;
			public UIButton UIBlocker;
			public UITransform ExplanationTransform;
		}

		private Settings _settings;
		/// <summary>
		/// Holds the pending Async from the latest Open, and is null while the menu is closed. Hide
		/// and the first-frame check in Initialize both read it.
		/// </summary>
		private Async _async;
		private ILocalizationHandler _localization;
		private IClientAdventureFacade _adventureFacade;
		private IRandomEventsManager _randomEventsManager;
		private IJsonSerializer _jsonSerializer;
		private IFactionLookup _factionLookup;
		private Common.Bacterias.IBacteriaLookup _bacteriaLookup;
		private Common.Artifacts.IArtifactLookup _artifactLookup;
		private Common.Skills.ISkillLookup _skillLookup;
		private Common.Army.IArmyFactory _armyFactory;
		private IClientSettings _clientSettings;
		private ISoundManager _soundManager;
		private IInputManager _inputManager;
		private IAsyncTaskProcessor _asyncTaskProcessor;
		private int _mapEntityId;
		private int _localCommanderId;

		/// <summary>
		/// Field-injected rather than taken through the constructor. It is only used in Open.
		/// </summary>
		[Inject] private ICommandWaiter _commandWaiter;

		[Inject]
		public RandomEventMenu(
			Settings settings,
			ILocalizationHandler localization,
			IClientAdventureFacade adventureFacade,
			IRandomEventsManager randomEventsManager,
			IJsonSerializer jsonSerializer,
			IFactionLookup factionLookup,
			Common.Bacterias.IBacteriaLookup bacteriaLookup,
			Common.Artifacts.IArtifactLookup artifactLookup,
			Common.Army.IArmyFactory armyFactory,
			IClientSettings clientSettings,
			ISoundManager soundManager,
			IInputManager inputManager,
			Common.Skills.ISkillLookup skillLookup,
			IAsyncTaskProcessor asyncTaskProcessor)
		{
			_settings = settings;
			_localization = localization;
			_adventureFacade = adventureFacade;
			_randomEventsManager = randomEventsManager;
			_jsonSerializer = jsonSerializer;
			_factionLookup = factionLookup;
			_bacteriaLookup = bacteriaLookup;
			_artifactLookup = artifactLookup;
			_armyFactory = armyFactory;
			_clientSettings = clientSettings;
			_soundManager = soundManager;
			_inputManager = inputManager;
			_skillLookup = skillLookup;
			_asyncTaskProcessor = asyncTaskProcessor;
		}

		public Async Open(RandomEventResult result)
		{
			// When a remote or AI team is in control, no popup is shown and a precompleted Async
			// is returned, so callers awaiting it continue at once.
			if (_adventureFacade.Teams.GetIsRemoteOrAI(_adventureFacade.Teams.LocalTeamInControlId))
			{
				return Async.MakePrecompleted();
			}

			_settings.TopGameObject.SetActive(true);

			// The container fades from 0 to 1 alpha over 0.2 seconds. It also slides up to y = 0
			// from 10% of the screen height below. For example, on a 1080-pixel-high screen it
			// starts 108 units down.
			_settings.ContainerCanvasGroup.alpha = 0f;
			_settings.ContainerCanvasGroup.DOFade(1f, 0.2f);
			_settings.ContainerCanvasGroup.transform.localPosition = UnityEngine.Vector3.down * (UnityEngine.Screen.height * 0.1f);
			_settings.ContainerCanvasGroup.transform.DOLocalMoveY(0, 0.2f).SetEase(Ease.OutCubic);

			_async = new Async();
			// The timeout is float.MaxValue, so the wait effectively lasts until Hide completes
			// the Async.
			_commandWaiter.Wait(_async, GetType().Name, float.MaxValue);

			_settings.DescriptionText.gameObject.SetActive(true);

			IRandomEventDefinition eventDef = _randomEventsManager.GetEvent(result.EventReference, _adventureFacade.Level.GetMap());

			_settings.HeaderText.Text = _localization.GetText(eventDef.NameKey);

			// The chain name line is visible only when the definition has a non-empty chain name
			// key.
			_settings.ChainNameText.Active = !string.IsNullOrEmpty(eventDef.EventChainNameKey);
			if (_settings.ChainNameText.Active)
			{
				_settings.ChainNameText.Text = _localization.GetText(eventDef.EventChainNameKey);
			}

			// Reward data is resolved from the definition using the result's EventSeed. The owner
			// lookup lets each reward be worded for the actual recipient.
			System.Collections.Generic.List<RuntimeRewardDataContainer> rewards = RuntimeRewardUtilities.GetRewardData(eventDef.Reward, result.EventSeed);
			Common.Gamestate.IBacteriaOwner owner = _adventureFacade.Bacterias.GetOwner(result.RecipientId, result.RecipientType);

			// Reward lines come first and penalty lines after, each ending in a newline.
			string rewardsText = string.Empty;
			foreach (RuntimeRewardDataContainer r in rewards)
			{
				rewardsText += r.GetLocalized(owner, _jsonSerializer, _localization, _factionLookup, _armyFactory, _bacteriaLookup, _artifactLookup, _skillLookup, _adventureFacade) + "\n";
			}

			System.Collections.Generic.List<Common.Penalties.RuntimePenaltyDataContainer> penalties = Common.Penalties.RuntimePenaltyUtilities.GetPenaltyData(eventDef.Penalty, result.EventSeed);
			foreach (Common.Penalties.RuntimePenaltyDataContainer p in penalties)
			{
				rewardsText += p.GetLocalized(_localization, _factionLookup, _adventureFacade) + "\n";
			}

			// The recipient sentence is added only when there is at least one reward or penalty to
			// attach it to.
			if (penalties.Count > 0 || rewards.Count > 0)
			{
				rewardsText += GetRecipientText(result, eventDef);
			}

			// The localized description and the reward block are separated by a blank line.
			_settings.DescriptionText.Text = _localization.GetText(eventDef.DescriptionKey) + "\n\n" + rewardsText;

			_settings.ConfirmButton.Active = true;

			// The explanation panel is hidden under the Developer50 and Developer75 content
			// profiles and shown under any other profile.
			_settings.ExplanationTransform.Active = _clientSettings.Debug.ContentProfile != Fennelia.Utilities.ContentProfileType.Developer50 && _clientSettings.Debug.ContentProfile != Fennelia.Utilities.ContentProfileType.Developer75;
			_settings.ExplanationTransform.SetDetails(new RandomEventExplanationDetails()
			{
				Result = result,
				Definition = eventDef
			});

			_soundManager.PostEvent("Adventure_RandomEventOccurred");

			// All three inputs go to Hide at MODAL level. Dispose and Hide remove them by
			// unregistering this object.
			_inputManager.AddInputCallback(InputLevel.MODAL, InputActions.UI.ExitMenu, Hide);
			_inputManager.AddInputCallback(InputLevel.MODAL, InputActions.UI.Cancel, Hide);
			_inputManager.AddInputCallback(InputLevel.MODAL, InputActions.UI.Confirm, Hide);
			_settings.ConfirmButton.SetInputIcon(InputActions.UI.Confirm);

			return _async;
		}

		/// <summary>
		/// Builds one sentence naming who receives the event's outcome. The key is built from the
		/// event Type and the recipient enum. Each branch supplies a different argument set, and
		/// the sentence is padded with a leading and trailing newline.
		/// </summary>
		private string GetRecipientText(RandomEventResult result, IRandomEventDefinition eventDef)
		{
			string rewardsText = string.Empty;

			switch (eventDef.EventRecipient)
			{
				case RandomEventRecipient.RecipientHasArtifact:
				case RandomEventRecipient.RecipientDoesNotHaveArtifact:
					rewardsText += "\n" + _localization.GetText($"Adventure/RandomEventsMenu/Recipient/{eventDef.Type}/{eventDef.EventRecipient}", GetLocalizedRecipientName(result), _artifactLookup.GetLocalizedName(eventDef.RecipientArtifactType)) + "\n";
					break;
				case RandomEventRecipient.RecipientHasSkillLevel:
				case RandomEventRecipient.RecipientDoesNotHaveSkillLevel:
				case RandomEventRecipient.RecipientHasBacteria:
				case RandomEventRecipient.RecipientDoesNotHaveBacteria:
					rewardsText += "\n" + _localization.GetText($"Adventure/RandomEventsMenu/Recipient/{eventDef.Type}/{eventDef.EventRecipient}", GetLocalizedRecipientName(result), eventDef.RecipientValue) + "\n";
					break;
				case RandomEventRecipient.RecipientHasUnitWithUpgrade:
					// Here the unit name uses the generic plural form. The unit-count case below
					// pluralizes by RecipientValue instead.
					rewardsText += "\n" + _localization.GetText($"Adventure/RandomEventsMenu/Recipient/{eventDef.Type}/{eventDef.EventRecipient}", GetLocalizedRecipientName(result), _localization.GetPluralTextGeneric(_factionLookup.GetUnit(eventDef.RecipientFactionIndex, eventDef.RecipientUnitIndex, eventDef.RecipientTroopUpgradeType).NameKey)) + "\n";
					break;
				case RandomEventRecipient.RecipientHasUnitCount:
					rewardsText += "\n" + _localization.GetText($"Adventure/RandomEventsMenu/Recipient/{eventDef.Type}/{eventDef.EventRecipient}", GetLocalizedRecipientName(result), eventDef.RecipientValue, _localization.GetPluralText(_factionLookup.GetUnit(eventDef.RecipientFactionIndex, eventDef.RecipientUnitIndex, eventDef.RecipientTroopUpgradeType).NameKey, eventDef.RecipientValue)) + "\n";
					break;
				case RandomEventRecipient.RecipientHasSkillPoints:
				case RandomEventRecipient.RecipientHasChampion:
				case RandomEventRecipient.RecipientDoesNotHaveChampion:
				case RandomEventRecipient.RecipientRulesChampion:
				case RandomEventRecipient.RecipientHasArtifactInInventory:
				case RandomEventRecipient.RecipientDoesNotHaveArtifactInInventory:
				case RandomEventRecipient.RecipientHasArtifactEquipped:
				case RandomEventRecipient.RecipientDoesNotHaveArtifactEquipped:
				case RandomEventRecipient.RecipientStealthed:
				case RandomEventRecipient.RecipientNotStealthed:
					rewardsText += "\n" + _localization.GetText($"Adventure/RandomEventsMenu/Recipient/{eventDef.Type}/{eventDef.EventRecipient}", GetLocalizedRecipientName(result)) + "\n";
					break;
				// None and any unlisted recipient kinds get the localized sentence with no
				// arguments.
				case RandomEventRecipient.None:
				default:
					rewardsText += "\n" + _localization.GetText($"Adventure/RandomEventsMenu/Recipient/{eventDef.Type}/{eventDef.EventRecipient}") + "\n";
					break;
			}

			return rewardsText;
		}

		/// <summary>
		/// Only recipients whose type implements ICommanderState get a real name from the commander
		/// registry. Any other type gets a fixed English placeholder.
		/// </summary>
		private string GetLocalizedRecipientName(RandomEventResult result)
		{
			if (typeof(Common.Gamestate.ICommanderState).IsAssignableFrom(result.RecipientType))
			{
				return _adventureFacade.Commanders.GetName(result.RecipientId);
			}
			return "Unknown Wielder Name";
		}

		public void Initialize()
		{
			_settings.ConfirmButton.OnClicked += Hide;
			_settings.UIBlocker.OnClicked += Hide;

			// One frame after initialization, the popup object is deactivated only if Open has not
			// set _async in the meantime. This leaves a menu opened in that first frame visible.
			_asyncTaskProcessor.WaitForNextFrame().Then(() => {
				if (_async == null)
				{
					_settings.TopGameObject.SetActive(false);
				}
			});
		}

		public void Dispose()
		{
			_settings.ConfirmButton.OnClicked -= Hide;
			_settings.UIBlocker.OnClicked -= Hide;
			// The null-conditional guards against an input manager that was never set.
			_inputManager?.Unregister(this);
		}

		public void Hide()
		{
			// The activeSelf check makes repeat calls a no-op. This matters because a button click
			// and an input action can both reach Hide.
			if (_settings.TopGameObject.activeSelf)
			{
				// Input callbacks are unregistered one frame later, not inside the callback that
				// triggered Hide.
				_asyncTaskProcessor.WaitForNextFrame().Then(() => _inputManager?.Unregister(this));
				_settings.ContainerCanvasGroup.alpha = 0f;
				_settings.TopGameObject.SetActive(false);

				// The field is cleared before Complete is called. If completion leads to another
				// Open, that call's new Async is not then overwritten with null.
				Async async = _async;
				_async = null;
				async?.Complete();
			}
		}
	}
}
