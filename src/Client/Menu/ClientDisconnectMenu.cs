/*
 * Shows a pop-up that lists the living, non-neutral teams during an online adventure game and lets
 * the host decide what happens to teams that have lost their players. Open returns an Async that
 * completes when the pop-up closes. While the pop-up is open it listens for disconnected-team
 * decisions and new turns and rebuilds the list on each one. It closes itself once no team is left
 * that has no connected client and no AI mode. List rows come from a pool: Spawn reuses hidden
 * rows before making new ones, and Despawn returns them. The host can also save the game and quit,
 * or quit to the main menu.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using Fennelia.Utilities;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Gamestate.Facade;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
	public class ClientDisconnectMenu : IClientDisconnectMenu, IInitializable, IDisposable
	{
		[Serializable]
		public class Settings
		{
			public CanvasGroup ContainerCanvasGroup;

			public UITextMesh HeaderText;
			public UITextMesh DescriptionText;

			public UIButton UIBlocker;

			public UIButton SaveAndQuitButton;
			public UIButton QuitButton;

			public UITransform EntryParent;
			public ClientDisconnectMenuEntry EntryPrefab;

			public GameObject ButtonsContainer;
		}

		private Settings _settings;

		private ILocalizationHandler _localization;
		private Async _async;

		private DiContainer _container;
		private IGameSaver _gameSaver;
		private IMenuSystem _menuSystem;
		private IClientAdventureFacade _adventureFacade;
		private IGame _game;

		/// <summary>
		/// Rows now on screen. Hidden rows wait in _inactiveEntries and are reused in first-in,
		/// first-out order.
		/// </summary>
		private List<ClientDisconnectMenuEntry> _activeEntries = new List<ClientDisconnectMenuEntry>();
		private Queue<ClientDisconnectMenuEntry> _inactiveEntries = new Queue<ClientDisconnectMenuEntry>();

		/// <summary>
		/// True from a successful Open until Hide. A repeated Open only refreshes the list.
		/// </summary>
		private bool _isOpen;

		[Inject]
		public ClientDisconnectMenu(
			Settings settings,
			ILocalizationHandler localization,
			DiContainer container,
			IGameSaver gameSaver,
			IMenuSystem menuSystem,
			IGame game)
		{
			_settings = settings;

			_localization = localization;
			_container = container;
			_gameSaver = gameSaver;
			_menuSystem = menuSystem;
			_game = game;
			_adventureFacade = _game.client.Context.GetInstance<IClientAdventureFacade>();

			// Hide runs at construction so the panel and blocker start hidden. Its event
			// unsubscribes are harmless before anything has subscribed.
			Hide();
		}

		public void Initialize()
		{
			_settings.SaveAndQuitButton.OnClicked += HandleSaveAndQuitClicked;
			_settings.QuitButton.OnClicked += HandleQuitButtonClicked;

			_settings.HeaderText.Text = _localization.GetText("Common/ClientDisconnectMenu/Title");
			// The description is set again on each Open, because the hosting state may differ by
			// then.
			SetDescriptionText(_game.isHosting);
		}

		public void Dispose()
		{
			_settings.QuitButton.OnClicked -= HandleQuitButtonClicked;
			_settings.SaveAndQuitButton.OnClicked -= HandleSaveAndQuitClicked;

			DespawnAll();
		}

		public Async Open()
		{
			// A second Open while the pop-up is showing returns the same pending Async, so every
			// caller is told about the same close.
			if (_isOpen)
			{
				Refresh();
				return _async;
			}

			// Only the host sees the save and quit buttons.
			_settings.ButtonsContainer.SetActive(_game.isHosting);
			SetDescriptionText(_game.isHosting);

			// Without a container the pop-up never opens. The current _async is returned as is,
			// which may be null.
			if (_settings.ContainerCanvasGroup == null)
			{
				return _async;
			}

			var newAsync = new Async();
			_async = newAsync;

			_isOpen = true;
			_settings.UIBlocker.gameObject.SetActive(true);
			_settings.ContainerCanvasGroup.gameObject.SetActive(true);
			_adventureFacade.Commands.OnDisconnectedTeamDecisionMade += HandleDisconnectedTeamDecisionMade;
			_adventureFacade.Commands.OnNewTurn += HandleNewTurn;
			Refresh();
			return newAsync;
		}

		private void Hide()
		{
			_adventureFacade.Commands.OnDisconnectedTeamDecisionMade -= HandleDisconnectedTeamDecisionMade;
			_adventureFacade.Commands.OnNewTurn -= HandleNewTurn;

			if (_settings.ContainerCanvasGroup == null)
			{
				return;
			}

			DespawnAll();
			_settings.ContainerCanvasGroup.gameObject.SetActive(false);
			_settings.UIBlocker.gameObject.SetActive(false);
			_isOpen = false;

			// The field is cleared before Complete, so anything reacting to the completion sees no
			// pending handle. A new Open then starts a fresh Async.
			Async _async = this._async;
			this._async = null;
			_async?.Complete();
		}

		private void HandleNewTurn(OnNewTurnPayload obj)
		{
			Refresh();
		}

		private void Refresh()
		{
			if (_settings.ContainerCanvasGroup == null)
			{
				return;
			}

			// The list is rebuilt from scratch on each refresh, rather than updated row by row.
			DespawnAll();

			var activeTeams = 0;

			foreach (var team in _adventureFacade.Teams.All)
			{
				if (team.GetIsNeutral() || team.IsAlive == false)
				{
					continue;
				}

				var entry = Spawn();
				var isSomeoneInTeam = _adventureFacade.Teams.GetClientsInTeam(team.Id).Length > 0;
				entry.Initialize(team, isSomeoneInTeam, _game.isHosting);

				// Only teams with no connected client and no AI mode count as still needing a
				// decision. With three living teams where only one has lost its players and has
				// AiMode None, the count is 1 and the pop-up stays open. A refresh that finds none
				// calls Hide.
				if (isSomeoneInTeam == false && team.AiMode == AiMode.None)
				{
					activeTeams++;
				}
			}

			if (activeTeams <= 0)
			{
				Hide();
			}
		}

		private void SetDescriptionText(bool isHost)
		{
			var key = isHost ? "Common/ClientDisconnectMenu/HostDescription" : "Common/ClientDisconnectMenu/ClientDescription";
			_settings.DescriptionText.Text = _localization.GetText(key);
		}

		private void HandleSetAIClicked(ITeamState team)
		{
			_adventureFacade.Commands.MakeDisconnectedTeamDecision(team.Id, DisconnectedTeamDecisionType.MakeAi);
		}

		private void HandleKillTeamClicked(ITeamState team)
		{
			_adventureFacade.Commands.MakeDisconnectedTeamDecision(team.Id, DisconnectedTeamDecisionType.KillTeam);
		}

		private void HandleSaveAndQuitClicked()
		{
			// For example, a map name that localizes to "Map" in round 5 gives
			// "Map_ONLINE_ROUND_5".
			var fileName =
				$"{_localization.GetText(_adventureFacade.Level.GetMap().Metadata.Name)}_ONLINE_ROUND_{_adventureFacade.Teams.CurrentRound}";
			// Quitting is chained to the save finishing. Hide is called right away without waiting
			// for that callback.
			_gameSaver.SaveAs(AdventureGameMode.DisconnectHostMigration, fileName).Wait(HandleQuitButtonClicked);
			Hide();
		}

		private void HandleQuitButtonClicked()
		{
			_menuSystem.AbandonGame(_game, SceneType.MainMenu);
		}

		private ClientDisconnectMenuEntry Spawn()
		{
			ClientDisconnectMenuEntry result = null;

			if (_inactiveEntries.Count > 0)
			{
				result = _inactiveEntries.Dequeue();
			}
			else
			{
				var instance = _container.InstantiatePrefab(_settings.EntryPrefab, _settings.EntryParent.MonoTransform);
				result = instance.GetComponent<ClientDisconnectMenuEntry>();
			}

			result.gameObject.SetActive(true);
			_activeEntries.Add(result);

			// Despawn sets these delegates to null, so a reused row does not carry the handlers
			// from its last use.
			result.OnKillClicked += HandleKillTeamClicked;
			result.OnSetAIClicked += HandleSetAIClicked;

			return result;
		}

		private void HandleDisconnectedTeamDecisionMade(OnDisconnectedTeamDecisionMadePayload payload)
		{
			Refresh();
		}

		private void Despawn(ClientDisconnectMenuEntry entry)
		{
			entry.OnKillClicked = null;
			entry.OnSetAIClicked = null;

			entry.gameObject.SetActive(false);

			// Moving a hidden row to the end keeps the hidden rows after the visible ones among
			// the parent's children.
			entry.transform.SetAsLastSibling();
			_inactiveEntries.Enqueue(entry);

			_activeEntries.Remove(entry);
		}

		private void DespawnAll()
		{
			// The loop runs backwards because Despawn removes each row from _activeEntries.
			for (var i = _activeEntries.Count - 1; i >= 0; i--)
			{
				Despawn(_activeEntries[i]);
			}

			_activeEntries.Clear();
		}
	}
}
