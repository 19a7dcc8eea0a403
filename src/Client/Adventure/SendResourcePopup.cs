/*
 * Runs a popup for sending resources to an allied team. Show sets the target team and the
 * position. On its first use it creates one button per resource, each with an aid amount that is
 * fixed when the button is made. A click sends a request from the local team in control to the
 * target team that is current at that moment. While the popup is enabled, every resource update
 * redraws the buttons: each shows its amount against what the local team owns and is enabled only
 * when the team can afford it.
 */
using System.Collections.Generic;
using Fennelia.GameConfig;
using Fennelia.Networking.Commands;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate.Facade;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    // The popup for sending resources to another team, shown next to the button that opened it: a button for each resource,
    // named by it, sends its amount (the co-op aid of the game config) from the local team, as long as the team has it.
    public class SendResourcePopup : MonoBehaviour
    {
        [SerializeField] private UIButton _resourceButtonPrefab;

        [Inject] private IClientAdventureFacade _adventureFacade;
        [Inject] private IClientCommandProcessor _commandProcessor;
        [Inject] private IGameConfig _gameConfig;

        private readonly List<(IUIButton Button, ResourceType Type, int Amount)> _buttons = new List<(IUIButton, ResourceType, int)>();

        public int TargetTeamId { get; private set; } = -1;

        private void OnEnable()
        {
            // Subscribed only while the popup is enabled, so a hidden popup does no redraws.
            _adventureFacade.Commands.OnResourceUpdated += HandleResourceUpdated;
        }

        private void OnDisable()
        {
            _adventureFacade.Commands.OnResourceUpdated -= HandleResourceUpdated;
        }

        public void Show(int targetTeamId, Vector3 position)
        {
            TargetTeamId = targetTeamId;
            transform.position = position;
            gameObject.SetActive(true);
            // The buttons are made once and reused; later shows only move the popup and retarget
            // it.
            if (_buttons.Count == 0)
            {
                foreach (ResourceType type in new[] { ResourceType.Gold, ResourceType.Stone, ResourceType.Wood, ResourceType.Glimmerweave, ResourceType.AncientAmber, ResourceType.CelestialOrb })
                {
                    var button = Instantiate(_resourceButtonPrefab.gameObject, transform).GetComponent<UIButton>();
                    button.gameObject.name = type.ToString();
                    // The amount comes from the game config, falling back to 500 for gold and 1
                    // for every other resource, and stays fixed for this button.
                    int amount = _gameConfig.GetValue("co-op.resourceAid." + type, type == ResourceType.Gold ? 500 : 1);
                    // TargetTeamId is read at click time, so the same buttons serve each target
                    // that Show sets.
                    button.OnClicked += () => _commandProcessor.SendRequest(new SendResourcesToAllyCommand.Request(_adventureFacade.Teams.LocalTeamInControlId, TargetTeamId, type, amount));
                    _buttons.Add((button, type, amount));
                }
            }
            Refresh();
        }

        public void Hide()
        {
            // Resets the target to -1, the same value it holds before the first Show.
            TargetTeamId = -1;
            gameObject.SetActive(false);
        }

        private void HandleResourceUpdated(ResourceUpdatedPayload payload)
        {
            Refresh();
        }

        private void Refresh()
        {
            var resources = _adventureFacade.Teams.Get(_adventureFacade.Teams.LocalTeamInControlId).Resources;
            foreach (var (button, type, amount) in _buttons)
            {
                // Example: a gold aid of 500 with 320 owned shows the gold sprite, then "500 /
                // 320", and the button is disabled.
                button.Text = UITextMeshIconUtilities.AppendResourceSprite("", type) + " " + amount + " / " + resources.GetResource(type).Amount;
                button.Interactable = resources.CanAffordResource(type, amount);
            }
        }
    }
}
