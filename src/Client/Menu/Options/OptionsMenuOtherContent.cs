/*
 * Draws the Other options page: a mods toggle, then an analytics section whose form depends on
 * whether the player has opted out. While analytics are on, the section shows an explanation, a
 * privacy policy button and an opt-out button. The opt-out button asks for confirmation, opts out
 * and refreshes the menu. Once opted out, only an explanation text is shown.
 */
using System;
using Fennelia.Analytics;
using Fennelia.GameConfig;
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.UI;
using UnityEngine;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Client.Menu.Options
{
    public class OptionsMenuOtherContent : IOptionsContent
    {
        readonly ConfirmPopup _confirmPopup;
        readonly ILavaAnalytics _analytics;
        readonly IGameConfig _gameConfig;
        readonly IClientSettings _clientSettings;
        readonly PlatformInformation _platformInformation;
        /// <summary>
        /// Stored so the opt-out confirmation can be placed at the button.
        /// </summary>
        IUIButton _optOutOfAnalyticsButton;

        public OptionsMenuOtherContent(ConfirmPopup confirmPopup, ILavaAnalytics analytics, IClientSettings clientSettings, IGameConfig gameConfig, PlatformInformation platformInformation)
        {
            _confirmPopup = confirmPopup;
            _analytics = analytics;
            _clientSettings = clientSettings;
            _gameConfig = gameConfig;
            _platformInformation = platformInformation;
        }

        public string NameKey => "Other";

        public void Draw(OptionsMenu optionsMenu, MenuFactoryController controller)
        {
            using (controller.SetAutoNavigationMode(false))
            {
                controller.AddToggle("EnableMods", _clientSettings.EnableMods, value => _clientSettings.EnableMods = value);
                controller.AddText("Analytics/Header");
                controller.AddDivider();

                if (_analytics.HasOptedOut)
                {
                    DrawDisabledAnalytics(controller);
                }
                else
                {
                    DrawEnabledAnalytics(optionsMenu, controller);
                }
            }
        }

        void DrawEnabledAnalytics(OptionsMenu optionsMenu, MenuFactoryController controller)
        {
            // The explanation box is 320 tall at double UI size and 220 otherwise. Only the height
            // is changed, and the width is kept.
            var height = _clientSettings.UISize == UISize.Double ? 320f : 220f;
            var textMesh = controller.AddText("Analytics/Body/On");
            textMesh.FontType = UI.FontType.Title_Size_2;
            textMesh.FontColor = UI.FontColor.Neutral_Lightest;
            textMesh.SizeDelta = new Vector2(textMesh.SizeDelta.x, height);
            controller.StartHorizontalLayout();

            // The configured privacy link is used first. The analytics service's own link is used
            // when the config has no value or an empty one.
            var privacyPolicyUrl = _gameConfig.TryGetValue<string>("analytics.privacyPolicyURL", _analytics.PrivacyURL);
            if (string.IsNullOrEmpty(privacyPolicyUrl))
            {
                privacyPolicyUrl = _analytics.PrivacyURL;
            }
            controller.AddButton("Analytics/PrivacyButton", () => Application.OpenURL(privacyPolicyUrl), MenuColor.Accent);

            // The click handler reads this field, which is assigned as soon as AddButton returns,
            // so it is set before any click.
            _optOutOfAnalyticsButton = controller.AddButton("Analytics/OptOutButton", () =>
            {
                _confirmPopup.Show("Options/Analytics/OptOutButton", "Options/Analytics/DisablePrompt", _optOutOfAnalyticsButton.MonoTransform.position, true, inputLevel: InputManagement.InputLevel.O_OptionsMenu).Wait(confirmation =>
                {
                    if (!confirmation)
                    {
                        return;
                    }
                    // Opting out before Refresh means a redraw takes the opted-out branch.
                    _analytics.OptOut();
                    optionsMenu.Refresh();
                });
            }, MenuColor.Red);
            // Closes the horizontal layout started above, so the two buttons sit side by side.
            controller.EndLayout();
        }

        void DrawDisabledAnalytics(MenuFactoryController controller)
        {
            // The opted-out text is 140 tall at double UI size and 110 otherwise. This branch adds
            // no button to opt back in.
            var height = _clientSettings.UISize == UISize.Double ? 140f : 110f;
            var textMesh = controller.AddText("Analytics/Body/Off");
            textMesh.FontType = UI.FontType.Title_Size_2;
            textMesh.FontColor = UI.FontColor.Neutral_Lightest;
            textMesh.SizeDelta = new Vector2(textMesh.SizeDelta.x, height);
        }

        public void OnContentOpened() { }

        public void OnContentClosed() { }
    }
}
