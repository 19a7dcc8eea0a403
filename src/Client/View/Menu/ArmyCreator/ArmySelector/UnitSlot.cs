/*
 * Wraps the widgets of one army slot and re-raises their events with the slot itself (and any new
 * value) attached, so an owner of many slots can tell which one fired. The owner drives the
 * display through Lock, Unlock and Empty, and through ShowSlider and HideSlider; Size and Cost
 * only write formatted text. The constructor subscribes to every widget event, and Dispose removes
 * each of those subscriptions.
 */
using System;
using UnityEngine;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using Fennelia.Utilities;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector {
    public class UnitSlot:IDisposable {
        public IUITransform Transform => _settings.Transform;
        public Action<UnitSlot> OnClicked;
        public Action<UnitSlot> OnDragged;
        public Action<UnitSlot> OnDropped;
        public Action<UnitSlot, int> OnInputChanged;
        public Action<UnitSlot, float> OnSliderValueChanged;
        public Action<UnitSlot,bool> OnUpgradeToggleValueChanged;
        private readonly Settings _settings;
        private readonly ILocalizationHandler _localizationHandler;

        /// <summary>
        /// Write-only; the value is shown with group separators, for example 1500 as "1,500" in
        /// cultures that use commas.
        /// </summary>
        public int Size {
            set { _settings.SizeInputField.InputFieldValue = $"{value:n0}"; }
        }
        public int Cost {
            set { _settings.CostText.Text = $"{value:n0}"; }
        }
        public UnitSlot(Settings settings, ILocalizationHandler localizationHandler) {
            if (settings == null) {
                throw new ArgumentNullException(nameof(settings));
            }
            if (localizationHandler == null) {
                throw new ArgumentNullException(nameof(localizationHandler));
            }
            _settings = settings;
            _localizationHandler = localizationHandler;

            _settings.Button.DraggingEnabled = true;
            // The toggle is reset before its handler is attached below, so this reset raises no
            // OnUpgradeToggleValueChanged.
            _settings.UpgradeToggle.ToggleValue = false;
            _settings.Button.OnClickedSelf += OnButtonOnClickedSelf;
            _settings.Button.OnDragged += OnButtonOnDragged;
            _settings.Button.OnDropped += OnButtonOnDropped;
            _settings.SizeInputField.OnInputFieldChanged += HandleInputFieldChanged;
            _settings.SizeSlider.OnSliderValueChanged += OnSizeSliderOnSliderValueChanged;
            _settings.UpgradeToggle.OnToggleValueChanged += HandleUpgradeToggleValueChanged;
        }

        private void OnSizeSliderOnSliderValueChanged(IUISlider x) {
            OnSliderValueChanged.SafeInvoke(this, x.SliderValue);
        }
        private void OnButtonOnDropped(IUITransform x) {
            OnDropped.SafeInvoke(this);
        }
        private void OnButtonOnDragged(IUITransform x) {
            OnDragged.SafeInvoke(this);
        }
        private void OnButtonOnClickedSelf(IUIButton x) {
            OnClicked.SafeInvoke(this);
        }
        private void HandleUpgradeToggleValueChanged() {
            OnUpgradeToggleValueChanged.SafeInvoke(this,_settings.UpgradeToggle.ToggleValue);
        }

        /// <summary>
        /// Hides the size input, shows the lock icon and hides the slider. The tooltip takes the
        /// text already in CostText, so Cost must be set before Lock for the tooltip to show the
        /// right cost.
        /// </summary>
        public void Lock() {
            _settings.Transform.Alpha = 1f;
            _settings.SizeInputField.Active = false;
            _settings.SizeLockedIcon.Active = true;
            _settings.Button.Tooltip = new TooltipDescription("ArmyCreator/UnitSlot/Locked".Localize(_localizationHandler,_settings.CostText.Text ));
            _settings.CostText.FontColor = FontColor.Yellow;
            HideSlider();
        }
        /// <summary>
        /// Does not reopen the slider; call ShowSlider for that.
        /// </summary>
        public void Unlock(TooltipDescription tooltip) {
            _settings.Transform.Alpha = 1f;
            _settings.SizeInputField.Active = true;
            _settings.SizeLockedIcon.Active = false;
            _settings.Button.Tooltip = tooltip;
            _settings.CostText.FontColor = FontColor.Orange;
        }
        /// <summary>
        /// The slot becomes fully transparent, and the state of the input field and lock icon is
        /// left as it was.
        /// </summary>
        public void Empty() {
            _settings.Transform.Alpha = 0f;
            _settings.Button.Tooltip = new TooltipDescription("ArmyCreator/UnitSlot/Empty".Localize(_localizationHandler));
            HideSlider();
        }

        /// <summary>
        /// The range is set before the value, so the value is placed within the new bounds. On
        /// WebGL, the size input field is also activated.
        /// </summary>
        public void ShowSlider(int value, int minValue, int maxValue) {
            _settings.SizeSlider.SliderMinValue = minValue;
            _settings.SizeSlider.SliderMaxValue = maxValue;
            _settings.SizeSlider.SliderValue = value;
            _settings.SizeSlider.Active = true;
            if(Platform.Current == Platform.Type.WebGL)
                _settings.SizeInputField.ActivateInputField();
        }
        public void HideSlider() {
            _settings.SizeSlider.Active = false;
        }

        /// <summary>
        /// An empty field gives 0. Text that cannot be read as a number is logged and also gives 0,
        /// so "abc" raises OnInputChanged with 0.
        /// </summary>
        private void HandleInputFieldChanged(IUITextMeshInputField input) {
            int value = 0;
            if (!string.IsNullOrEmpty(input.InputFieldValue)) {
                try {
                    value = input.InputFieldValueInt;
                }
                catch (Exception e) {
                    UnityEngine.Debug.Log($"Exception:{e.Message}. inputText:{input.InputFieldValue}");
                    value = 0;
                }
            }

            OnInputChanged.SafeInvoke(this, value);
        }

        public void Dispose() {
            _settings.Button.OnClickedSelf -= OnButtonOnClickedSelf;
            _settings.Button.OnDragged -= OnButtonOnDragged;
            _settings.Button.OnDropped -= OnButtonOnDropped;
            _settings.SizeInputField.OnInputFieldChanged -= HandleInputFieldChanged;
            _settings.SizeSlider.OnSliderValueChanged -= OnSizeSliderOnSliderValueChanged;
            _settings.UpgradeToggle.OnToggleValueChanged -= HandleUpgradeToggleValueChanged;
        }

        /// <summary>
        /// Scene widgets, filled in by UnitSlotInstaller.
        /// </summary>
        public class Settings {
            public IUITransform Transform;
            public IUIButton Button;
            public IUITextMeshInputField SizeInputField;
            public IUIImage SizeLockedIcon;
            public IUITextMesh CostText;
            public IUISlider SizeSlider;
            public IUIToggle UpgradeToggle;
        }

        /// <summary>
        /// A Zenject factory for creating slots.
        /// </summary>
        public class Factory:Zenject.PlaceholderFactory<UnitSlot> {
            
        }
    }
}
