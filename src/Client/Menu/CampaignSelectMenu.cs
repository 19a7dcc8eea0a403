/*
 * Builds the campaign selection screen: Initialize fills one slot per faction campaign that the
 * current content profile allows, adds an optional custom campaign entry, wires back navigation
 * and sets the platform activity. Clicking an entry loads or creates that campaign's saved state,
 * then opens either the campaign map selection or the first map's intro cutscene. Zenject calls
 * Initialize and Dispose through the installer's interface bindings, so handlers added in
 * Initialize are removed in Dispose.
 */
using System;
using System.Linq;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.Menu.Common;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.SocialPlatforms;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
	public class CampaignSelectMenu : IMenu, SongsOfConquest.Client.UI.IPoolable, IInitializable, IDisposable
	{
		[Serializable]
		public class Settings
		{
			public UITransform MenuTransform;
			public UITextMesh TitleText;
			public UIBackButton BackButton;
			public CampaignSelectMenuEntry CustomCampaignEntry;
			/// <summary>
			/// Entries are matched to factions by position, so the order of this list decides which
			/// slot shows which faction's campaign.
			/// </summary>
			public System.Collections.Generic.List<CampaignSelectMenuEntry> _campaignEntries = new System.Collections.Generic.List<CampaignSelectMenuEntry>();

		}

		private Settings _settings;
		private ILocalizationHandler _localizationHandler;
		private IMenuSystem _menuSystem;
		private IClientSettings _clientSettings;
		private SongsOfConquest.Common.ICampaignStateHandler _campaignStateHandler;
		private IActivityManager _activityManager;
		private ICampaignManifest _campaignManifest;
		private readonly InputManagement.IInputManager _inputManager;

		[Inject]
		public CampaignSelectMenu(
			Settings settings,
			ILocalizationHandler localizationHandler,
			IMenuSystem menuSystem,
			IClientSettings clientSettings,
			SongsOfConquest.Common.ICampaignStateHandler campaignStateHandler,
			IActivityManager activityManager,
			ICampaignManifest campaignManifest,
			InputManagement.IInputManager inputManager)
		{
			// Only settings is null-checked; the other dependencies are stored as given.
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));
			_localizationHandler = localizationHandler;
			_menuSystem = menuSystem;
			_clientSettings = clientSettings;
			_campaignStateHandler = campaignStateHandler;
			_activityManager = activityManager;
			_campaignManifest = campaignManifest;
			_inputManager = inputManager;
		}

		public bool Active
		{
			get => _settings.MenuTransform.Active;
			set => _settings.MenuTransform.Active = value;
		}
		public bool ShowOnStart => true;

		public void Initialize()
		{
			_settings.BackButton.OnClicked += HandleBackButtonClicked;
			// The UI ExitMenu input action and the on-screen back button share one handler, and
			// both return to the main menu.
			_inputManager.AddInputCallback(SongsOfConquest.Client.InputManagement.InputActions.UI.ExitMenu, HandleBackButtonClicked);

			_settings.TitleText.Text = _localizationHandler.GetText("Campaign/CampaignSelect/Header");
			_settings.BackButton.Text = _localizationHandler.GetText("Campaign/CampaignSelect/BackButton");

			var activityData = new Bitwave.Platform.DynamicActivityData()
			{
				OverrideDetails = new Bitwave.Platform.ActivityString(Bitwave.Platform.ActivityStringType.Localization, "RichPresence/Details/InCampaignSelect")
			};
			_activityManager.SetActivity(ActivityName.InCampaignSelect, ref activityData);

			// Every slot is hidden first, so slots with no faction, or whose campaign falls
			// outside the content profile, stay hidden.
			_settings._campaignEntries.ForEach(x => x.DisableEntry());
			// Enum.GetValues returns the faction values ordered by underlying value; NotApplicable
			// is dropped so only real factions map to slots.
			var factions = ((FactionTypes[])Enum.GetValues(typeof(FactionTypes))).Where(x => (int)x != (int)FactionTypes.NotApplicable).ToArray();
			// The loop stops at the shorter of the two lists: with 4 slots and 6 factions only the
			// first 4 factions get a slot, and with 6 slots and 4 factions the last 2 slots stay
			// hidden.
			for ( int i = 0; i < UnityEngine.Mathf.Min(_settings._campaignEntries.Count, factions.Length); i++ )
			{
				// The campaign is looked up by the faction value's ToString() name.
				ICampaignDefinition campaignDef = _campaignManifest.GetCampaign(factions[i].ToString());
				CampaignSelectMenuEntry entry = _settings._campaignEntries[i];

				if ( _clientSettings.Debug.ContentProfile.IsIncludedInProfile(campaignDef.ContentProfile) )
				{
					entry.EnableEntry(campaignDef);
					// A lambda subscribed here cannot be removed with -=, so Dispose clears each
					// entry's callback by assigning null.
					entry.OnStartCampaignClicked += def => HandleCampaignClicked(_campaignStateHandler, _menuSystem, def);
				}
			}

			// The custom campaign entry appears only when the debug content profile includes
			// DebugMaps.
			if ( _clientSettings.Debug.ContentProfile.IsIncludedInProfile(Fennelia.Utilities.ContentProfileType.DebugMaps) )
			{
				_settings.CustomCampaignEntry.OnStartCampaignClicked += HandleCustomCampaignClicked;
				_settings.CustomCampaignEntry.EnableEntry("Campaign/Custom/Title", string.Empty, "Campaign/Custom/Description", "Campaign/Custom/Button");
				// NotApplicable with the Unset team color gives the custom entry a neutral look.
				_settings.CustomCampaignEntry.SetAppearance(FactionTypes.NotApplicable, (int)TeamColorController.TeamColor.Unset);
			}
			else
			{
				_settings.CustomCampaignEntry.DisableEntry();
			}
		}

		/// <summary>
		/// The clicked definition is ignored; the custom entry only opens the custom campaign
		/// selection scene, without a loading screen.
		/// </summary>
		private void HandleCustomCampaignClicked(ICampaignDefinition obj)
		{
			_menuSystem.SceneLoader.Load(SceneType.CustomCampaignSelect, new SceneLoaderOptions() { UseLoadingScreen = false, RequireInputToContinue = false }, null);
		}

		/// <summary>
		/// Public and static, taking its dependencies as arguments, so it works without a menu
		/// instance.
		/// </summary>
		public static void HandleCampaignClicked(SongsOfConquest.Common.ICampaignStateHandler stateHandler, IMenuSystem menuSystem, ICampaignDefinition definition)
		{
			// Stored state for the campaign is fetched first; the scene load runs inside the Wait
			// callback, after the lookup resolves.
			stateHandler.Get(definition.Identifier, false)
						.Wait(state =>
						{
							// With no stored state, a fresh one is created and saved at once, so
							// the next lookup for this identifier finds it.
							if ( state == null )
							{
								UnityEngine.Debug.Log("Creating new campaign state for " + definition.Identifier);
								state = stateHandler.Create(definition.Identifier);

								stateHandler.Save(state);
							}
							LoadNextScene(menuSystem, definition, state);
						});
		}

		/// <summary>
		/// Only the campaign's first map decides the target scene.
		/// </summary>
		private static void LoadNextScene(IMenuSystem menuSystem, ICampaignDefinition definition, SongsOfConquest.Common.CampaignState state)
		{
			// The intro cutscene is skipped when the first map is already completed in the state
			// or has no intro video; a new campaign whose first map has an intro video takes the
			// cutscene branch.
			if ( state.Levels.Any(x => x.Identifier == definition.Maps[0].Identifier && x.IsCompleted)
				|| string.IsNullOrEmpty(definition.Maps[0].IntroVideo) )
			{
				menuSystem.SceneLoader.Load(SceneType.CampaignMapSelect, SceneLoaderOptions.NoLoadingScreen, (container) =>
				{
					// Both objects are bound into the new scene's container so its injected
					// classes receive this campaign and its state.
					container.BindInstance(definition);
					container.BindInstance(state);
				});
			}
			else
			{
				menuSystem.SceneLoader.Load(SceneType.Cutscene, SceneLoaderOptions.NoLoadingScreen, (container) =>
				{
					// The cutscene data carries the definition, the state and the first map's
					// identifier.
					container.BindInstance(new Cutscenes.CutscenePlayer.CampaignCutsceneData(definition, state, true, false, definition.Maps[0].Identifier));
				});
			}
		}

		public void OnOpened()
		{
		}

		public void OnClosed()
		{
		}

		public void Dispose()
		{
			_settings.BackButton.OnClicked -= HandleBackButtonClicked;
			_inputManager.Unregister(this);

			foreach ( CampaignSelectMenuEntry entry in _settings._campaignEntries )
			{
				// Assigning null drops every subscriber, including the lambdas added in
				// Initialize.
				entry.OnStartCampaignClicked = null;
			}

			_settings.CustomCampaignEntry.OnStartCampaignClicked -= HandleCustomCampaignClicked;
		}

		private void HandleBackButtonClicked()
		{
			// Unlike the scene loads started from entries, returning to the main menu uses a
			// loading screen.
			_menuSystem.SceneLoader.Load(SceneType.MainMenu, SceneLoaderOptions.LoadingScreen);
		}
	}
}
