/*
 * Shows one partner team in the co-op menu, with its name, faction, colour and alive or dead
 * state, plus one button per resource. Each button shows the resource icon and amount and is
 * enabled only when the sender can afford it. The buttons are created lazily the first time
 * SetResources runs, and a click reports the team id and button index through OnResourceClicked.
 * SetResources must come before SetTeam, because SetTeam builds the tooltips from the buttons and
 * their current text.
 */
using System;
using System.Collections.Generic;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class CoopMenuTeamEntry : MonoBehaviour
    {
        [SerializeField] private UITextMesh _nameText;
        [SerializeField] private UIButton _resourceButtonPrefab;

        [SerializeField] private GameObject _aliveContainer;
        [SerializeField] private GameObject _deadContainer;

        /// <summary>
        /// A public field rather than an event, so the menu can both add a handler and reset it to
        /// null. It receives the team id from SetTeam and the resource index.
        /// </summary>
        public Action<int, int> OnResourceClicked;

        [Inject] private ILocalizationHandler _localization;

        private IUIButton[] _resourceButtons;

        private int _currentTeam;

        public void SetResources(CoopMenu.ResourceEntry[] resourceEntries)
        {
            TryCreateResourceButtons(resourceEntries);

            for (int i = 0; i < resourceEntries.Length; i++)
            {
                var entry = resourceEntries[i];

                bool isGold = entry.type == ResourceType.Gold;
                // Gold buttons are set to width 235 and all others to 184; the existing height is
                // kept.
                float xSize = isGold ? 235 : 184;

                var button = _resourceButtons[i];

                button.Size = new Vector3(xSize, button.Size.y);
                button.Text = UITextMeshIconUtilities.AppendResourceSprite("", entry.type) + " " + entry.amount.ToString();
                button.Interactable = entry.canAfford;
            }
        }

        private void TryCreateResourceButtons(IReadOnlyCollection<CoopMenu.ResourceEntry> resourceEntries)
        {
            IUIButton CreateResourceButton() =>
                Instantiate(_resourceButtonPrefab.gameObject, _resourceButtonPrefab.transform.parent).GetComponent<IUIButton>();

            // Buttons are rebuilt only when the number of entries changes. A row reused with the
            // same count keeps its buttons and click handlers.
            if (_resourceButtons != null && _resourceButtons.Length == resourceEntries.Count)
                return;

            _resourceButtons = new IUIButton[resourceEntries.Count];

            // The prefab button itself serves as index 0, and copies for indices 1 to n-1 are
            // created beside it. An empty entry array would throw here.
            _resourceButtons[0] = _resourceButtonPrefab;
            _resourceButtonPrefab.OnClicked += () => HandleResourceButtonClicked(0);

            for (int i = 1; i < _resourceButtons.Length; i++)
            {
                // Each closure captures its own copy of the index, not the shared loop variable,
                // so button i reports i.
                int index = i;

                var resource = CreateResourceButton();
                _resourceButtons[index] = resource;
                resource.OnClicked += () => HandleResourceButtonClicked(index);
            }
        }

        private void HandleResourceButtonClicked(int index) => OnResourceClicked?.Invoke(_currentTeam, index);

        public void SetTeam(int teamId, string teamName, int teamFaction, int teamColor, bool isAlive)
        {
            _currentTeam = teamId;

            _nameText.Text = teamName;
            GetComponent<FactionUIController>().SetFaction(teamFaction);
            GetComponent<TeamColorController>().Color = teamColor;

            // The tooltip embeds the button text that SetResources wrote, so calling SetTeam first
            // would leave the text empty or throw on null buttons.
            foreach (var resource in _resourceButtons)
                resource.SetTooltip(_localization.GetText("Adventure/CoopMenu/Send", resource.Text, teamName));

            _aliveContainer.SetActive(isAlive);
            _deadContainer.SetActive(!isAlive);
        }

        /// <summary>
        /// Index 0 is the prefab button, so this needs SetResources to have run.
        /// </summary>
        public Selectable GetFirstSelectable() => _resourceButtons[0].GetSelectable();
    }
}
