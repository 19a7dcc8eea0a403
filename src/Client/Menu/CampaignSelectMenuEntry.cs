/*
 * A single card on the campaign selection screen that shows a campaign's localized texts and
 * faction look, and reports its start button or a UI submit event through OnStartCampaignClicked
 * with the stored campaign definition. The owning menu fills it with one of the EnableEntry
 * overloads, and the button is listened to only while the component is enabled.
 */
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Localization;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// ISubmitHandler lets a submit event on this object start the campaign the same way a button
    /// click does.
    /// </summary>
    public class CampaignSelectMenuEntry : MonoBehaviour, ISubmitHandler
    {
        [Inject]
        private ILocalizationHandler _localizationHandler;
        [SerializeField]
        private UITransform _mainTransform;
        [SerializeField]
        private UITextMesh _campaignNameText;
        [SerializeField]
        private UITextMesh _campaignSubHeaderText;
        [SerializeField]
        private UITextMesh _campaignDescriptionText;
        [SerializeField]
        private UIButton _startCampaignButton;
        [SerializeField]
        private TeamColorController _colorController;
        [SerializeField]
        private FactionUIController _factionUIController;

        /// <summary>
        /// Set only by the definition overload of EnableEntry and passed to OnStartCampaignClicked
        /// on click.
        /// </summary>
        private ICampaignDefinition _definition;

        /// <summary>
        /// A settable property rather than an event, so the owner can clear all subscribers by
        /// assigning null.
        /// </summary>
        public Action<ICampaignDefinition> OnStartCampaignClicked { get; set; }

        /// <summary>
        /// Shows the entry and localizes the title, subtitle and description keys taken from the
        /// definition; the color and faction display follow the definition's faction.
        /// </summary>
        public void EnableEntry(ICampaignDefinition definition)
        {
            _definition = definition;

            _mainTransform.Active = true;

            _startCampaignButton.Text = _localizationHandler.GetText("Campaign/CampaignSelect/StartCampaignButton");
            _campaignNameText.Text = _localizationHandler.GetText(definition.Title);
            _campaignSubHeaderText.Text = _localizationHandler.GetText(definition.SubTitle);
            _campaignDescriptionText.Text = _localizationHandler.GetText(definition.Description);

            _colorController.SetFactionColor(_definition.Faction);
            _factionUIController.SetFaction(_definition.Faction);
        }

        /// <summary>
        /// Unlike the definition overload, this sets only the four texts: _definition, the
        /// visibility of _mainTransform and the faction look stay unchanged, so the caller sets
        /// appearance separately.
        /// </summary>
        public void EnableEntry(string nameKey, string subHeaderKey, string descriptionKey, string buttonKey)
        {
            _campaignNameText.Text = _localizationHandler.GetText(nameKey);
            _campaignSubHeaderText.Text = _localizationHandler.GetText(subHeaderKey);
            _campaignDescriptionText.Text = _localizationHandler.GetText(descriptionKey);
            _startCampaignButton.Text = _localizationHandler.GetText(buttonKey);
        }

        public void SetAppearance(FactionTypes faction, int color)
        {
            _colorController.Color = color;
            _factionUIController.SetFaction(faction);
        }

        public void DisableEntry()
        {
            _mainTransform.Active = false;
        }

        private void Awake()
        {
            // The button gets the UI Confirm input icon once, when the component wakes.
            _startCampaignButton.SetInputIcon(InputActions.UI.Confirm);
        }

        private void OnEnable()
        {
            // Subscribing in OnEnable and removing in OnDisable keeps a disabled entry from
            // reacting to clicks and avoids duplicate subscriptions when it is toggled repeatedly.
            _startCampaignButton.OnClicked += HandleButtonClicked;
        }

        private void OnDisable()
        {
            _startCampaignButton.OnClicked -= HandleButtonClicked;
        }

        private void HandleButtonClicked()
        {
            // The ?. skips the call when no callback is assigned.
            OnStartCampaignClicked?.Invoke(_definition);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            HandleButtonClicked();
        }
    }
}
