/*
 * A row in the client disconnect menu that shows a team's name with its status (AI player,
 * connected or disconnected) and, for the host, offers kill and set-AI buttons for a human team
 * that is not connected. Initialize must run before the buttons are used, since the click handlers
 * pass the stored team to OnKillClicked or OnSetAIClicked.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
	public class ClientDisconnectMenuEntry : MonoBehaviour
	{
		[SerializeField]
		private UIButton _killTeamButton;
		[SerializeField]
		private UIButton _setAIButton;

		[SerializeField]
		private UnityTransform _buttonContainer;
		[SerializeField]
		private UITextMesh _nameText;

		public Action<ITeamState> OnKillClicked { get; set; }
		public Action<ITeamState> OnSetAIClicked { get; set; }

		[Inject]
		private ILocalizationHandler _localization;

		private ITeamState _team;
		private bool _isConnected;

		private void OnEnable()
		{
			_killTeamButton.OnClicked += HandleKillTeamClicked;
			_setAIButton.OnClicked += HandleSetAiClicked;
		}

		private void OnDisable()
		{
			_killTeamButton.OnClicked -= HandleKillTeamClicked;
			_setAIButton.OnClicked -= HandleSetAiClicked;
		}

		public void Initialize(ITeamState teamState, bool isConnected, bool isHosting)
		{
			_team = teamState;
			_isConnected = isConnected;

			// Buttons show only when all three hold: the team is not connected, its AI mode is
			// Off, and this client is hosting.
			_buttonContainer.Active = !_isConnected && (teamState.AiMode == AiMode.Off) && isHosting;
			// AI mode wins over connection state, so an AI-controlled team reads as AIPlayer even
			// when connected; otherwise Connected or Disconnected picks the localization key
			// suffix.
			string mode = teamState.AiMode != AiMode.Off ? "AIPlayer" : _isConnected ? "Connected" : "Disconnected";
			_nameText.Text = _localization.GetText("Common/ClientDisconnectMenu/Entry/NameFormat", _team.Name, _localization.GetText($"Common/ClientDisconnectMenu/Entry/{mode}"));
		}

		private void HandleSetAiClicked()
		{
			OnSetAIClicked.SafeInvoke(_team);
		}

		private void HandleKillTeamClicked()
		{
			OnKillClicked.SafeInvoke(_team);
		}
	}
}
