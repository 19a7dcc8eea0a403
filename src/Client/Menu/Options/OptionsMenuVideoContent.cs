/*
 * Builds the Video tab of the options menu through MenuFactoryController and writes each change
 * straight into client settings or the display manager. Resolution, fullscreen, vsync, frame-rate
 * cap, render scale, graphics quality and terrain quality appear only on the Steam and GOG
 * standalone platforms. Energy saving, UI size, bloom and depth of field appear on every platform.
 * The vsync toggle, frame-rate dropdown and render-scale slider are kept in fields so their
 * handlers can update each other, which means Draw must run before any of those handlers.
 */
using System.Collections.Generic;
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.SocialPlatforms;
using SongsOfConquest.Utilities;
using UnityEngine;
using IUIToggle = SongsOfConquest.Client.UI.IUIToggle;

namespace SongsOfConquest.Client.Menu.Options
{
    public class OptionsMenuVideoContent : IOptionsContent
    {
        private readonly IDisplayManager _displayManager;
        private readonly IClientSettings _clientSettings;
        private readonly ILocalizationHandler _localizationHandler;
        private readonly PlatformInformation _platformInformation;
        
        /// <summary>
        /// Filled by AddResolutionDropdown; a dropdown index is used directly as an index into this
        /// array.
        /// </summary>
        private Resolution[] _resolutions;
        private IUIToggle _vsyncToggle;
        private IUITextMeshDropdown _targetFramerateDropdown;
        private IUISlider _renderScaleSlider;
        /// <summary>
        /// Index 0 is the localized "Off" entry; every other entry is numeric text that is parsed
        /// back into a frame rate.
        /// </summary>
        private List<UITextMeshDropdown.Option> _targetFramerateOptions;

        public OptionsMenuVideoContent(IDisplayManager displayManager,
            IClientSettings clientSettings,
            ILocalizationHandler localizationHandler,
            PlatformInformation platformInformation)
        {
            _displayManager = displayManager;
            _clientSettings = clientSettings;
            _localizationHandler = localizationHandler;
            _platformInformation = platformInformation;
        }

        public string NameKey => "Video";

        public void Draw(OptionsMenu optionsMenu, MenuFactoryController controller)
        {
            // Automatic navigation is turned off while these controls are added, for as long as
            // the returned scope lives.
            using (controller.SetAutoNavigationMode(false))
            {
                // The mask combines both standalone stores, and Includes tests whether the running
                // platform is one of them.
                var supportsAdvancedSettings = (PlatformMask.StandaloneSteam
                                                | PlatformMask.StandaloneGog).Includes(_platformInformation.Platform);

                if (supportsAdvancedSettings)
                {
                    AddResolutionDropdown(controller);

                    if (_displayManager.AllowWindowed)
                    {
                        // Offered only when the display manager allows windowed mode.
                        controller.AddToggle("Fullscreen", _displayManager.Fullscreen, value => { _displayManager.Fullscreen = value; });
                    }

                    _vsyncToggle = controller.AddToggle("VSync", _clientSettings.UseVSync, HandleToggleVSync);

                    _targetFramerateOptions = new List<UITextMeshDropdown.Option>()
                    {
                        new(_localizationHandler.GetText("Common/Off")),
                        new("20"),
                        new("30"),
                        new("40"),
                        new("50"),
                        new("60"),
                        new("70"),
                        new("80"),
                        new("90"),
                        new("100"),
                    };
                    
                    // Must follow the assignment above, because
                    // OptionIndexForTargetFramerateSetting reads _targetFramerateOptions.
                    _targetFramerateDropdown = controller.AddTextMeshDropdown("TargetFramerate", _targetFramerateOptions,
                                                                              OptionIndexForTargetFramerateSetting(), HandleChangeTargetFramerate);
                }

                controller.AddTextMeshEnumDropdown("EnergySaving", _clientSettings.EnergySave, (EnergySaveType type) => { _clientSettings.EnergySave = type; }, false);

                if (supportsAdvancedSettings)
                {
                    AddRenderScaleSlider(controller);

                    controller.AddTextMeshEnumDropdown("GraphicsQuality", _clientSettings.GraphicsQuality, HandleQualitySet, false);

                    // Terrain quality is kept in a static field on CartographyConstants, not in
                    // client settings, so the change applies to the whole process.
                    controller.AddTextMeshEnumDropdown("TerrainQuality", Fennelia.Cartography.CartographyConstants.quality, (Fennelia.Cartography.Rendering.CartographyQuality quality) =>
                    {
                        Fennelia.Cartography.CartographyConstants.quality = quality;
                    }, false);
                }

                controller.AddDivider(8);

                controller.AddTextMeshEnumDropdown("UISize", _clientSettings.UISize, (UISize mode) => { _clientSettings.UISize = mode; }, false);

                controller.AddDivider(8);

                controller.AddToggle("EnableBloom", _clientSettings.EnableBloom, value => { _clientSettings.EnableBloom = value; });

                controller.AddToggle("EnableDof", _clientSettings.EnableDOF, value => { _clientSettings.EnableDOF = value; });
            }
        }

        private void HandleQualitySet(GraphicsQuality quality)
        {
            _clientSettings.GraphicsQuality = quality;
            // Shows the render scale stored for the newly chosen quality, falling back to that
            // quality's defaults. The slider exists because this dropdown is only built on the
            // same platforms as the slider.
            _renderScaleSlider.SetSliderValue(_clientSettings.GetRenderScale(_clientSettings.GraphicsQuality, RenderScaleSettings.GetDefaultValues(_clientSettings.GraphicsQuality)), true);
        }

        private int OptionIndexForTargetFramerateSetting()
        {
            // The setting is matched by text: 60 becomes "60" and selects index 5. Values not in
            // the list, such as 144 or -1, fall back to index 0 (Off).
            var str = _clientSettings.TargetFramerate.ToString();
            for (int i = 0; i < _targetFramerateOptions.Count; i++)
            {
                if (_targetFramerateOptions[i].Text == str)
                {
                    return i;
                }
            }

            return 0;
        }

        private void HandleChangeTargetFramerate(int selection)
        {
            // Choosing "40" stores 40 and unchecks vsync. "Off" fails to parse and stores -1.
            if (int.TryParse(_targetFramerateOptions[selection].Text, out int framerate))
            {
                _clientSettings.TargetFramerate = framerate;
                _vsyncToggle.ToggleValue = false;
            }
            else
            {
                _clientSettings.TargetFramerate = -1;
            }
        }

        private void HandleToggleVSync(bool value)
        {
            _clientSettings.UseVSync = value;
            if (value)
            {
                // Turning vsync on sets the frame-rate dropdown back to Off, so the UI never shows
                // vsync together with a cap.
                _targetFramerateDropdown.DropdownValue = 0;
            }
        }

        private void AddRenderScaleSlider(MenuFactoryController controller)
        {
            // Ranges from 0.25 to 1 and is drawn as 25% to 100%. Each value is stored for the
            // graphics quality that is current when it is set.
            _renderScaleSlider = controller.AddSlider("RenderScale",
                                                      _clientSettings.GetRenderScale(_clientSettings.GraphicsQuality,
                                                                                     RenderScaleSettings.GetDefaultValues(_clientSettings.GraphicsQuality)), 0.25f, 1,
                                                      (value) => { _clientSettings.SetRenderScale(_clientSettings.GraphicsQuality, value); });
            _renderScaleSlider.UseWholeNumbers = false;
            _renderScaleSlider.DrawAsPercent = true;
        }

        private void AddResolutionDropdown(MenuFactoryController controller)
        {
            var resolutionDropdownList = new List<UITextMeshDropdown.Option>();
            // Stays 0 when no resolution matches the stored string; if several match, the last one
            // wins.
            var index = 0;
            _resolutions = _displayManager.GetAvailableResolutions();
            for (var i = 0; i < _resolutions.Length; i++)
            {
                var resolution = _resolutions[i];
                var resolutionString = resolution.ToString();
                resolutionDropdownList.Add(new UITextMeshDropdown.Option(resolutionString));
                // Matching compares Unity's Resolution.ToString text with the stored string.
                if (resolutionString == _clientSettings.StoredResolution)
                {
                    index = i;
                }
            }

            controller.AddTextMeshDropdown("Resolution", resolutionDropdownList, index, HandleResolutionChanged);
        }

        private void HandleResolutionChanged(int index)
        {
            // Ignores a negative or out-of-range index, and a call made before the resolution list
            // was filled.
            if (_resolutions != null && index >= 0 && index < _resolutions.Length)
            {
                _displayManager.SetResolution(_resolutions[index]);
            }
        }

        /// <summary>
        /// Required by IOptionsContent; this tab needs no work on open or close.
        /// </summary>
        public void OnContentOpened()
        {
        }

        public void OnContentClosed()
        {
        }
    }
}
