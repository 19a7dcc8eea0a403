/*
 * Draws a page of debug switches, mostly for the debug part of client settings. Each control reads
 * its current value when drawn and writes every change back immediately.
 */
using SongsOfConquest;
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.Settings;
using UnityEngine;
using Fennelia.Selection;
using SongsOfConquest.Client;

namespace SongsOfConquest.Client.Menu.Options
{
    public class OptionsMenuTrailerContent : IOptionsContent
    {
        readonly IClientSettings _clientSettings;

        public OptionsMenuTrailerContent(IClientSettings clientSettings)
        {
            _clientSettings = clientSettings;
        }

        public string NameKey => "Trailer";

        public void Draw(OptionsMenu optionsMenu, MenuFactoryController controller)
        {
            // Auto navigation is off only while these controls are added.
            using (controller.SetAutoNavigationMode(false))
            {
                // These toggles map directly, so a ticked box means the named debug flag is true.
                controller.AddToggle("DisableTooltips", _clientSettings.Debug.DisableTooltips, value => _clientSettings.Debug.DisableTooltips = value);
                controller.AddToggle("DisableStoryLetterbox", _clientSettings.Debug.DisableStoryLetterbox, value => _clientSettings.Debug.DisableStoryLetterbox = value);
                controller.AddToggle("DisableAdventureHoverIndicators", _clientSettings.Debug.DisableAdventureHoverIndicators, value => _clientSettings.Debug.DisableAdventureHoverIndicators = value);
                controller.AddToggle("DisableAutomaticWielderSelection", _clientSettings.Debug.DisableAutomaticWielderSelection, value => _clientSettings.Debug.DisableAutomaticWielderSelection = value);
                controller.AddToggle("DisableBattleVictoryPopup", _clientSettings.Debug.DisableBattleVictoryPopup, value => _clientSettings.Debug.DisableBattleVictoryPopup = value);
                controller.AddToggle("DisableBattleUIAndHoverElements", _clientSettings.Debug.DisableBattleUIAndHoverElements, value => _clientSettings.Debug.DisableBattleUIAndHoverElements = value);
                controller.AddToggle("DisableBattleAI", _clientSettings.Debug.DisableBattleAI, value => _clientSettings.Debug.DisableBattleAI = value);
                controller.AddToggle("DisableWindEffects", _clientSettings.Debug.DisableWindEffects, value => _clientSettings.Debug.DisableWindEffects = value);
                controller.AddToggle("DisableBattleStackSizes", _clientSettings.Debug.DisableBattleStackSizes, value => _clientSettings.Debug.DisableBattleStackSizes = value);
                controller.AddToggle("ToggleUIHotkeyAlwaysActive", _clientSettings.Debug.ToggleUIHotkeyAlwaysActive, value => _clientSettings.Debug.ToggleUIHotkeyAlwaysActive = value);
                // The spell delay slider is limited to the range 0 through 30.
                controller.AddSlider("SpellDelay", _clientSettings.Debug.SpellDelay, 0f, 30f, value => _clientSettings.Debug.SpellDelay = value);
                // Outlines use a static flag on OutlineHelper, not client settings, and the toggle
                // is inverted. With outlines enabled the box shows unticked, and ticking it writes
                // false to EnableOutlines.
                controller.AddToggle(
                    "Disable Outlines",
                    !OutlineHelper.EnableOutlines,
                    value => OutlineHelper.EnableOutlines = !value);
                // Critical hits are inverted the same way: the box is ticked when CriticalHits is
                // false, and ticking it sets CriticalHits to false.
                controller.AddToggle("Disable critical hits", !_clientSettings.Debug.CriticalHits, value => _clientSettings.Debug.CriticalHits = !value);
                // This toggle and the gamepad crosshair toggle map directly again, not inverted.
                controller.AddToggle("Enable Move To Position", _clientSettings.Debug.EnableMoveToPosition, value => _clientSettings.Debug.EnableMoveToPosition = value);
                controller.AddToggle("Disable Gamepad Crosshair", _clientSettings.Debug.DisableGamepadCrosshair, value => _clientSettings.Debug.DisableGamepadCrosshair = value);
            }
        }

        /// <summary>
        /// Opening and closing need no work because every control writes its value as it changes.
        /// </summary>
        public void OnContentOpened() { }

        public void OnContentClosed() { }

    }
}
