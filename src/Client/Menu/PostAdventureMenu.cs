/*
 * Runs the end-of-adventure screen for both victory and defeat. Start hides the object, hooks up
 * the buttons, records the panels' resting positions and caches the objective providers.
 * ShowVictory or ShowDefeat then fills in the title, objectives or custom text, faction image and
 * buttons for the current game mode, pushes the selection layer, registers for pause-level input
 * and starts the AnimateContent coroutine. Each Show creates a new Async handed to the command
 * waiter; it is completed when continuing or restarting a campaign, or on destruction. Hide undoes
 * the layer, input and objective entries, and the click handlers leave, restart or open other
 * menus.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using Fennelia.Networking;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.InputManagement;
using static SongsOfConquest.Client.Menu.Cutscenes.CutscenePlayer;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Objectives;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Zenject;
using Logger = Fennelia.Utilities.Logger;

namespace SongsOfConquest.Client.Menu
{
	public class PostAdventureMenu : MonoBehaviour, IPostAdventureMenu
	{
		[Header("General")]
		[SerializeField]
		private UITextMesh _descriptionTitle = null;
		[SerializeField]
		private UITextMesh _description;
		[SerializeField]
		private UIButton _loadButton;
		[SerializeField]
		private UIButton _quitToMainButton;

		[SerializeField]
		private RectTransform _background;

		[SerializeField]
		private CanvasGroup _defeatCanvasgroup;
		[SerializeField]
		private CanvasGroup _victoryCanvasgroup;
		[SerializeField]
		private CanvasGroup _descriptionCanvasgroup;
		[SerializeField]
		private CanvasGroup _buttonCanvasGroup;

		[SerializeField]
		private UITransform _objectiveEntryContainer;
		[SerializeField]
		private PostAdventureMenuObjectiveEntry _objectiveEntryPrefab;

		[SerializeField]
		private Volume _postProcessinVolume;

		[SerializeField]
		private GameObject _descriptionSpacer;

		[SerializeField]
		private UISelectionLayer _selectionLayer;

		[SerializeField]
		private UIButton _playerStatsButton;
		[SerializeField]
		private CanvasGroup _playerStatsButtonContainer;

		[Header("Skirmish")]

		[SerializeField]
		private UIButton _statsButton;

		[Header("VFX")]
		[SerializeField]
		private CanvasGroup _victoryBurst;

		[Header("Faction-based Game over images")]
		[SerializeField]
		private UIImage _winImage;
		[SerializeField]
		private UIImage _loseImage;
		[SerializeField]
		private Sprite[] _victoryImages;
		[SerializeField]
		private Sprite[] _defeatImages;

		[Header("Campaign")]

		[SerializeField]
		private UIButton _continueCampaignButton;
		[SerializeField]
		private UIButton _restartMapButton;

		[Inject]
		private IPostAdventureStatsMenu _statsMenu = null;
		[Inject]
		private ISoundManager _soundManager = null;
		[Inject]
		private IMenuSystem _menuSystem = null;
		[Inject]
		private IClientAdventureFacade _adventureFacade = null;
		[Inject]
		private ICampaignStateHandler _campaignStateHandler = null;
		[Inject]
		private ICampaignManifest _campaignManifest = null;
		[Inject]
		private IGame _game;
		[Inject]
		private ILocalizationHandler _localizationHandler;
		[Inject]
		private ICommandWaiter _commandWaiter;
		[Inject]
		private IUISelectionLayerStack _selectionLayerStack;
		[Inject]
		private IInputManager _inputManager;

		/// <summary>
		/// Fetched once in Start from the client context and shared by both Show methods to list
		/// objectives.
		/// </summary>
		private IObjectiveProvider[] _objectiveProviders;

		private Vector2 _topDecorationStartPosition;
		/// <summary>
		/// Resting anchored positions captured in Start. AnimateContent moves each panel 200 units
		/// up and tweens it back to these, so they must be read before any animation has offset the
		/// panels.
		/// </summary>
		private Vector2 _descriptionContainerStartPosition;
		private Vector2 _defeatStartPosition;
		private Vector2 _victoryStartPosition;

		/// <summary>
		/// Null until the first Show; replaced by each Show and completed by the continue, restart
		/// and destroy paths.
		/// </summary>
		private Async _async;

		private void Start()
		{
			// Starting inactive matters because both Show methods treat an active object as
			// "already open" and return early.
			gameObject.SetActive(false);
			_statsButton.OnClicked += HandleStatsClicked;
			_continueCampaignButton.OnClicked += HandleContinueCampaignClicked;
			_restartMapButton.OnClicked += HandleRestartMapClicked;
			_loadButton.OnClicked += HandleLoadClicked;
			_quitToMainButton.OnClicked += HandleQuitToMainClicked;
			_playerStatsButton.OnClicked += HandleLinkToPlayerStats;
			_descriptionContainerStartPosition = _descriptionCanvasgroup.GetComponent<RectTransform>().anchoredPosition;
			_defeatStartPosition = _defeatCanvasgroup.GetComponent<RectTransform>().anchoredPosition;
			_victoryStartPosition = _victoryCanvasgroup.GetComponent<RectTransform>().anchoredPosition;
			_objectiveProviders = _game.client.Context.GetAllInstances<IObjectiveProvider>();
			// Zero weight keeps the post-processing effect off; only ShowDefeat raises it to 1.
			_postProcessinVolume.weight = 0;
			_descriptionSpacer.SetActive(false);
		}

		private void OnDestroy()
		{
			// Popped only if still on the stack, since Hide may already have removed it.
			if(_selectionLayer != null && _selectionLayerStack.IsLayerOnStack(_selectionLayer)){ _selectionLayerStack.Pop(_selectionLayer); }
			_inputManager.Unregister(this);
			// Completes the pending wait if the menu is destroyed while still open.
			if(_async != null){ _async.Complete(); }
			_statsButton.OnClicked -= HandleStatsClicked;
			_continueCampaignButton.OnClicked -= HandleContinueCampaignClicked;
			_restartMapButton.OnClicked -= HandleRestartMapClicked;
			_loadButton.OnClicked -= HandleLoadClicked;
			_quitToMainButton.OnClicked -= HandleQuitToMainClicked;
			_playerStatsButton.OnClicked -= HandleLinkToPlayerStats;
		}

		public void ShowVictory(AdventureGameResult payload)
		{
			if(gameObject.activeSelf)
			{
				Debug.LogWarning("Trying to show win menu more than once, it's already open. Returning");
				return;
			}
			// A fresh Async per showing; the command waiter is given it under this type's name.
			_async = new Async();
			_commandWaiter.Wait(_async, GetType().Name);

			_descriptionTitle.Text = _localizationHandler.GetText("Adventure/PostAdventureMenu/ObjectivesTitleVictory");

			_postProcessinVolume.weight = 0;

			gameObject.SetActive(true);

			_defeatCanvasgroup.gameObject.SetActive(false);
			_victoryCanvasgroup.gameObject.SetActive(true);

			// Kills any earlier tween on the burst before starting a new one so loops don't pile
			// up; -1 loops with Yoyo pulses the alpha to 0.75 and back every 0.8 seconds, forever.
			_victoryBurst.DOKill();
			_victoryBurst.DOFade(0.75f, 0.8f).SetLoops(-1, LoopType.Yoyo);

			// Needs a FactionUIController on this object or an ancestor; its index picks the
			// faction image.
			int factionIndex = GetComponentInParent<FactionUIController>().GetFaction();
			SetupVictoryImage(factionIndex);

			SetupButtons(true);

			_inputManager.RegisterAsButtonPoller(this, InputLevel.Pause);
			_selectionLayerStack.Push(_selectionLayer);

			// Without custom text, only the local team's completed objectives (progress at least
			// 1) are listed; with custom text the title is hidden and that text is shown instead.
			if (string.IsNullOrWhiteSpace(payload.CustomText))
			{
				_description.gameObject.SetActive(false);
				var objectivesToShow = _objectiveProviders
					.SelectMany(x => x.GetAllForTeam(_adventureFacade.Teams.LocalTeamInControlId)).ToArray();
				foreach (var objective in objectivesToShow)
				{
					if (objective.progress >= 1f)
					{
						var entry = Instantiate(_objectiveEntryPrefab, _objectiveEntryContainer.MonoTransform);
						entry.SetObjective(objective, _localizationHandler);
					}
				}
			}
			else
			{
				_descriptionTitle.Active = false;
				_description.gameObject.SetActive(true);
				_description.Text = _localizationHandler.TryGetText(payload.CustomText, payload.CustomText);
			}

			// The object was activated above, which Unity requires before a coroutine can start on
			// it.
			StartCoroutine(AnimateContent(true));
		}

		public void ShowDefeat(int loserId, string loseConditionText, string customText)
		{
			if(gameObject.activeSelf)
			{
				Debug.LogWarning("Trying to show defeat menu twice, it's already open. Returning");
				return;
			}
			_async = new Async();
			_commandWaiter.Wait(_async, GetType().Name);

			_descriptionTitle.Text = _localizationHandler.GetText("Adventure/PostAdventureMenu/ObjectivesTitleDefeat");
			// Defeat turns the post-processing volume fully on; Hide sets it back to 0.
			_postProcessinVolume.weight = 1f;
			_defeatCanvasgroup.gameObject.SetActive(true);
			_victoryCanvasgroup.gameObject.SetActive(false);

			// Activated before StartCoroutine below, which would fail on an inactive object.
			gameObject.SetActive(true);

			// The objective list appears only when both texts are blank, and shows the loser's
			// unfinished objectives (progress below 1), the reverse of the victory filter.
			if (string.IsNullOrWhiteSpace(loseConditionText) && string.IsNullOrWhiteSpace(customText))
			{
				_description.gameObject.SetActive(false);
				var objectivesToShow = _objectiveProviders
					.SelectMany(x => x.GetAllForTeam(loserId)).ToArray();
				foreach (var objective in objectivesToShow)
				{
					if (objective.progress < 1f)
					{
						var entry = Instantiate(_objectiveEntryPrefab, _objectiveEntryContainer.MonoTransform);
						entry.SetObjective(objective, _localizationHandler);
					}
				}
			}
			else
			{
				_descriptionTitle.Active = false;
				_description.gameObject.SetActive(true);
				// Example: loseConditionText "A" and customText "B" give "A", a blank line, then
				// B's localized text; a null loseConditionText with customText "B" gives the blank
				// line followed by B's text.
				var text = loseConditionText ?? "";
				if (!string.IsNullOrWhiteSpace(customText))
				{
					text += "\n\n";
					text += _localizationHandler.TryGetText(customText, customText);
				}
				_description.Text = text;
				var winIfSurviveUntil = GetWinBeforeRoundCondition();

				// Adds a turn-limit entry when the local team has a WinIfSurviveUntil condition
				// and the next round is its target. Example: CurrentRound 9 and Round 10 gives 9 +
				// 1 == 10, so the entry is added and reports round 10.
				if (winIfSurviveUntil != null && _adventureFacade.Teams.CurrentRound + 1 == winIfSurviveUntil.Round)
				{
					_descriptionSpacer.SetActive(true);
					var entry = Instantiate(_objectiveEntryPrefab, _objectiveEntryContainer.MonoTransform);
					entry.SetFailedLoseCondition(_localizationHandler.GetText("Adventure/PostAdventureMenu/TurnLimitReached", winIfSurviveUntil.Round));
				}
			}

			int factionIndex = GetComponentInParent<FactionUIController>().GetFaction();
			SetupDefeatImage(factionIndex);

			SetupButtons(false);

			_inputManager.RegisterAsButtonPoller(this, InputLevel.Pause);
			_selectionLayerStack.Push(_selectionLayer);

			StartCoroutine(AnimateContent(false));
		}

		/// <summary>
		/// Returns the first WinIfSurviveUntil lose condition defined for the local team in
		/// control, or null when the map has none for that team.
		/// </summary>
		private MapFormat.AdventureMapMetadata.LoseCondition GetWinBeforeRoundCondition()
		{
			var map = _adventureFacade.Level.GetMap();
			var team = _adventureFacade.Teams.LocalTeamInControl;
			foreach (var lose in map.Metadata.LoseConditionDefinitions.Where(x => x.Team == team.Id))
			{
				if (lose.Type == LoseConditionType.WinIfSurviveUntil)
				{
					return lose;
				}
			}
			return null;
		}

		/// <summary>
		/// Resets every panel to hidden (alpha 0, background Y scale 0, panels 200 units up), then
		/// reveals them in order. With duration 0.2 it waits 2 s, scales the background in over 0.2
		/// s, waits 0.4 s, drops in the victory or defeat headline with its sound, waits 0.2 s,
		/// drops in the description, waits 0.2 s, then fades in the buttons. The player-stats
		/// container starts 2 s later.
		/// </summary>
		private IEnumerator AnimateContent(bool isVictory)
		{
			_background.localScale = new Vector3(1, 0, 1);
			_defeatCanvasgroup.alpha = 0;
			_victoryCanvasgroup.alpha = 0;
			_descriptionCanvasgroup.alpha = 0;
			_buttonCanvasGroup.alpha = 0;
			_playerStatsButtonContainer.alpha = 0;
			var defeatRect = _defeatCanvasgroup.GetComponent<RectTransform>();
			defeatRect.anchoredPosition = _defeatStartPosition + Vector2.up * 200;
			var victRect = _victoryCanvasgroup.GetComponent<RectTransform>();
			victRect.anchoredPosition = _victoryStartPosition + Vector2.up * 200;
			var descriptionRect = _descriptionCanvasgroup.GetComponent<RectTransform>();
			descriptionRect.anchoredPosition = _descriptionContainerStartPosition + Vector2.up * 200;

			const float duration = 0.2f;
			// duration * 10 gives a 2 second pause before anything appears.
			yield return new WaitForSeconds(duration * 10);

			_background.DOScale(1, duration);
			yield return new WaitForSeconds(duration * 2);

			if (isVictory)
			{
				_soundManager.PostEvent("Adventure_WinGame");
				_victoryCanvasgroup.DOFade(1, duration);
				victRect.DOAnchorPos(_victoryStartPosition, duration).SetEase(Ease.OutBack);
			}
			else
			{
				_soundManager.PostEvent("Adventure_LoseGame");
				_defeatCanvasgroup.DOFade(1, duration);
				defeatRect.DOAnchorPos(_defeatStartPosition, duration).SetEase(Ease.OutBack);
			}

			yield return new WaitForSeconds(duration);

			_descriptionCanvasgroup.DOFade(1, duration);
			descriptionRect.DOAnchorPos(_descriptionContainerStartPosition, duration).SetEase(Ease.OutBack);
			yield return new WaitForSeconds(duration);

			_buttonCanvasGroup.DOFade(1, duration);
			_playerStatsButtonContainer.DOFade(1, duration).SetDelay(2);
		}

		/// <summary>
		/// Maps the faction to a fixed slot in _victoryImages: Elf 0, Human 1, Orc 2, Undead 3. The
		/// array therefore needs at least four sprites, and any other faction logs an error and
		/// uses slot 0.
		/// </summary>
		private void SetupVictoryImage(int factionIndex)
		{
			FactionTypes factionType = FactionTypesExtensions.GetFactionTypeFromIndex(factionIndex);

			switch (factionType)
			{
				case FactionTypes.Elf:
					_winImage.Sprite = _victoryImages[0];
					break;
				case FactionTypes.Human:
					_winImage.Sprite = _victoryImages[1];
					break;
				case FactionTypes.Orc:
					_winImage.Sprite = _victoryImages[2];
					break;
				case FactionTypes.Undead:
					_winImage.Sprite = _victoryImages[3];
					break;
				default:
					Debug.LogError(String.Format("[PostAdventureMenu] No victory image found for faction {0}. Case needs to be added!", factionType));
					_winImage.Sprite = _victoryImages[0];
					break;
			}

			// Resizes the image to the chosen sprite's own pixel size, since faction sprites may
			// differ in size.
			_winImage.SetNativeSize();
		}

		/// <summary>
		/// Same faction-to-slot mapping as SetupVictoryImage, applied to _defeatImages and
		/// _loseImage.
		/// </summary>
		private void SetupDefeatImage(int factionIndex)
		{
			FactionTypes factionType = FactionTypesExtensions.GetFactionTypeFromIndex(factionIndex);

			switch (factionType)
			{
				case FactionTypes.Elf:
					_loseImage.Sprite = _defeatImages[0];
					break;
				case FactionTypes.Human:
					_loseImage.Sprite = _defeatImages[1];
					break;
				case FactionTypes.Orc:
					_loseImage.Sprite = _defeatImages[2];
					break;
				case FactionTypes.Undead:
					_loseImage.Sprite = _defeatImages[3];
					break;
				default:
					Debug.LogError(String.Format("[PostAdventureMenu] No defeat image found for faction {0}. Case needs to be added!", factionType));
					_loseImage.Sprite = _defeatImages[0];
					break;
			}

			_loseImage.SetNativeSize();
		}

		/// <summary>
		/// Hides every button first, then enables only those the current mode needs, so nothing
		/// stays visible from an earlier showing. Any mode not listed throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private void SetupButtons(bool isWin)
		{
			// Interactable is restored on both campaign buttons each time the menu is set up.
			_continueCampaignButton.Interactable = true;
			_restartMapButton.Interactable = true;

			_continueCampaignButton.gameObject.SetActive(false);
			_restartMapButton.gameObject.SetActive(false);
			_statsButton.gameObject.SetActive(false);
			_loadButton.gameObject.SetActive(false);
			_quitToMainButton.gameObject.SetActive(false);
			_playerStatsButton.gameObject.SetActive(false);

			switch (_adventureFacade.Level.StartInfo.Mode)
			{
				case AdventureGameMode.Quickplay:
				case AdventureGameMode.ForgedBattle:
					_statsButton.gameObject.SetActive(true);
					_loadButton.gameObject.SetActive(true);
					_quitToMainButton.gameObject.SetActive(true);
					_playerStatsButton.gameObject.SetActive(true);
					_selectionLayer.DefaultSelectable = _statsButton.GetSelectable();
					break;

				case AdventureGameMode.SoloSkirmish:
					_statsButton.gameObject.SetActive(true);
					_quitToMainButton.gameObject.SetActive(true);
					_playerStatsButton.gameObject.SetActive(true);
					_selectionLayer.DefaultSelectable = _statsButton.GetSelectable();
					break;

				case AdventureGameMode.Campaign:
					// Campaign victory offers only Continue; campaign defeat offers Restart, Load
					// and Quit instead.
					_continueCampaignButton.gameObject.SetActive(isWin);
					_restartMapButton.gameObject.SetActive(!isWin);
					_loadButton.gameObject.SetActive(!isWin);
					_quitToMainButton.gameObject.SetActive(!isWin);
					_selectionLayer.DefaultSelectable = _continueCampaignButton.GetSelectable();
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			// The quit label matches HandleQuitToMainClicked's destination: the map editor when
			// the game was started from it, otherwise the main menu.
			_quitToMainButton.Text = _localizationHandler.GetText(_game.properties.GetStartedFromEditor() ? "Pause/MapEditor" : "Adventure/PostAdventureMenu/QuitToMainButton");
		}

		/// <summary>
		/// Reverses a Show: pops the selection layer if present, unregisters input, destroys the
		/// objective entries so the next showing starts empty, deactivates the object and resets
		/// the volume weight. _async is left as it is.
		/// </summary>
		public void Hide()
		{
			if(_selectionLayerStack.IsLayerOnStack(_selectionLayer)){ _selectionLayerStack.Pop(_selectionLayer); }
			_inputManager.Unregister(this);
			_description.gameObject.SetActive(false);
			_objectiveEntryContainer.DestroyAllChildren(true);
			gameObject.SetActive(false);
			_postProcessinVolume.weight = 0;
		}

		/// <summary>
		/// Uses the same started-from-editor check as the quit label in SetupButtons to choose the
		/// scene.
		/// </summary>
		private void HandleQuitToMainClicked()
		{
			if(_game.properties.GetStartedFromEditor())
			{
				_menuSystem.AbandonGame(_game, SceneType.MapEditor);
				return;
			}
			_menuSystem.AbandonGame(_game, MainMenuSceneType.MainMenu);
		}

		private void HandleLoadClicked()
		{
			// Opens the load menu for the mode of the game just finished.
			_menuSystem.ShowLoadGame(_adventureFacade.Level.StartInfo.Mode);
		}

		/// <summary>
		/// Looks up the campaign definition first, hides the button and completes the pending
		/// Async. It then requests the campaign state and, once that is available, abandons the
		/// game to the cutscene scene, binding the definition, state and current level identifier
		/// into that scene's container.
		/// </summary>
		private void HandleContinueCampaignClicked()
		{
			var campaignDefinition = _campaignManifest.GetCampaign(_adventureFacade.Level.StartInfo.Campaign.CampaignIdentifier);
			_continueCampaignButton.Active = false;
			if(_async != null){ _async.Complete(); }
			_campaignStateHandler.Get(_adventureFacade.Level.StartInfo.Campaign.CampaignIdentifier, true).Wait(campaignState =>
			{
				_menuSystem.AbandonGame(_game, SceneType.Cutscene, container =>
				{
					container.BindInstance(new CampaignCutsceneData(campaignDefinition, campaignState, false, false, _adventureFacade.Level.StartInfo.Campaign.CampaignLevelIdentifier));
				});
			});
		}

		/// <summary>
		/// Deactivates the defeat-path buttons, completes the pending Async, then asks the menu
		/// system to restart the current campaign mission.
		/// </summary>
		private void HandleRestartMapClicked()
		{
			_loadButton.Active = false;
			_quitToMainButton.Active = false;
			_restartMapButton.Active = false;
			if(_async != null){ _async.Complete(); }
			_menuSystem.RestartCampaignMission();
		}

		private void HandleStatsClicked()
		{
			_statsMenu.ShowMenu();
		}

		private void HandleLinkToPlayerStats()
		{
			// Leaves the current game for the player-stats scene, whatever the mode.
			_menuSystem.AbandonGame(_game, MainMenuSceneType.PlayerStats);
		}
	}
}
