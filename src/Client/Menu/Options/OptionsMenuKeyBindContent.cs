/*
 * Builds the hotkey rebinding page on non-console platforms. Draw lists each overrideable action
 * under category and subcategory headers and records each row by action. Row buttons start rebinds
 * through the input manager, and a failed result shows a popup. Rows are redrawn only by the
 * binding-changed handler, which is attached between OnContentOpened and OnContentClosed, or by a
 * full reset. Closing saves overrides, disposes the rows and empties the row map for the next
 * Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Localization;
using UnityEngine;

namespace SongsOfConquest.Client.Menu.Options
{
    public class OptionsMenuKeyBindContent
    {
        readonly ILocalizationHandler _localizationHandler;
        readonly IInputManager _inputManager;
        readonly ConfirmPopup _confirmPopup;
        /// <summary>
        /// Holds one row per drawn action. Add throws on a repeated key, so this must be empty
        /// before Draw runs, which OnContentClosed ensures.
        /// </summary>
        Dictionary<ActionReference, IUIKeyBinding> _keyBinders = new Dictionary<ActionReference, IUIKeyBinding>();
        /// <summary>
        /// Kept so the reset confirmation can be placed at the button.
        /// </summary>
        IUIButton _resetButton;

        public OptionsMenuKeyBindContent(ILocalizationHandler localizationHandler, IInputManager inputManager, ConfirmPopup confirmPopup)
        {
            _localizationHandler = localizationHandler;
            _inputManager = inputManager;
            _confirmPopup = confirmPopup;
        }

        public void Draw(OptionsMenu optionsMenu, MenuFactoryController controller)
        {
            // Consoles get no rows, so the row map stays empty and the handlers find nothing to
            // update.
            if (Application.isConsolePlatform)
            {
                return;
            }

            controller.AddText(_localizationHandler.GetText("Hotkeys/Header"));
            _resetButton = controller.AddButton(_localizationHandler.GetText("Hotkeys/Reset/Button"), () => ClearAllBindings());

            _resetButton.Tooltip = new TooltipDescription(_localizationHandler.GetText("Hotkeys/Reset/Button/Tooltip"));

            // Sorting by category, then subcategory, then identifier keeps each group's actions
            // together, and the header logic below depends on that.
            var query = _inputManager.GetAllOverrideableActions().OrderBy(x => x.categoryName).ThenBy(x => x.subCategoryName).ThenBy(x => x.action.Identifier);

            string category = string.Empty;
            string subCategory = string.Empty;
            foreach (var resultContainer in query)
            {
                // A header is written only when the category changes, and the subcategory is reset
                // so that a subcategory repeated under a new category gets its header again. For
                // example, rows (Camera, none), (Camera, Zoom) and (Units, Zoom) give the headers
                // Camera, Zoom, Units, Zoom.
                if (resultContainer.categoryName != category)
                {
                    controller.AddText(_localizationHandler.TryGetText("Hotkeys/Category/" + resultContainer.categoryName, resultContainer.categoryName));
                    category = resultContainer.categoryName;
                    subCategory = string.Empty;
                }

                // Actions with no subcategory get no subcategory header, and missing localized
                // text falls back to the raw name.
                if (!string.IsNullOrEmpty(resultContainer.subCategoryName) && resultContainer.subCategoryName != subCategory)
                {
                    controller.AddText(_localizationHandler.TryGetText("Hotkeys/Category/" + resultContainer.categoryName + "/" + resultContainer.subCategoryName, resultContainer.subCategoryName));
                    subCategory = resultContainer.subCategoryName;
                }

                var binder = controller.AddKeyBinding();
                _keyBinders.Add(resultContainer.action, binder);

                binder.Text = _localizationHandler.TryGetText("Hotkeys/" + resultContainer.action.Identifier, resultContainer.action.Identifier);
                SetupBindButton(binder, resultContainer);
                binder.AddPlusButton(_localizationHandler.GetText("Hotkeys/Add"), true, () => TryAddBind(resultContainer.action));
            }
        }

        /// <summary>
        /// Redraws only rows this page drew, and only when the input manager returns a container
        /// for the action.
        /// </summary>
        void HandleBindingChanged(ActionReference action)
        {
            if (!_keyBinders.ContainsKey(action))
            {
                return;
            }

            var binder = _keyBinders[action];
            if (_inputManager.TryGetOverride(action, out var container))
            {
                SetupBindButton(binder, container);
            }
        }

        /// <summary>
        /// Rebuilds a row from scratch. Without an override it shows the default binding; with one
        /// it shows the default's modifier keys joined with the override key.
        /// </summary>
        void SetupBindButton(IUIKeyBinding keyBinding, BindingContainer bindingContainer)
        {
            keyBinding.ClearButtons();

            if (bindingContainer.currentOverride == null)
            {
                keyBinding.AddDefaultBinding(bindingContainer.defaultBinding);
                return;
            }

            // Each part of the default except the last is kept if it mentions shift, control, ctrl
            // or alt, ignoring case. For example, default "Ctrl | S" with override "D" keeps
            // "Ctrl" and labels the row "Ctrl | D". A default with no "|" gives the override
            // alone.
            List<string> modifiers = new List<string>();
            string[] parts = bindingContainer.defaultBinding.Split("|", System.StringSplitOptions.None);
            for (int i = 0; i < parts.Length - 1; i++)
            {
                string raw = parts[i].Trim();
                if (raw.Contains("shift", System.StringComparison.InvariantCultureIgnoreCase)
                    || raw.Contains("control", System.StringComparison.InvariantCultureIgnoreCase)
                    || raw.Contains("ctrl", System.StringComparison.InvariantCultureIgnoreCase)
                    || raw.Contains("alt", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    modifiers.Add(raw);
                }
            }

            modifiers.Add(bindingContainer.currentOverride);
            keyBinding.AddOverrideButton(bindingContainer.action, string.Join(" | ", modifiers), _localizationHandler.GetText("Hotkeys/Remove"), () => TryAddBind(bindingContainer.action), () => TryRemoveBind(bindingContainer.action));
        }

        void ShowBindingInstructions()
        {
            // Only the "Win" instructions are shown. The popup has no buttons and sits at screen
            // centre, so TryAddBind has to close it.
            string key = "Win";
            _confirmPopup.ShowButtonLess("Hotkeys/Instructions/Header", "Hotkeys/Instructions/" + key, new Vector2(Screen.width * 0.5f, Screen.height * 0.5f), true, inputLevel: InputLevel.O_OptionsMenu);
        }

        void TryAddBind(ActionReference action)
        {
            ShowBindingInstructions();
            // The instructions stay up until the rebind completes and are force-closed on any
            // outcome. The row is not redrawn here.
            _inputManager.AddOverride(action).Wait(bindResult =>
            {
                _confirmPopup.ForceClose();
                if (bindResult.result != RebindingResult.Success)
                {
                    TryShowPopup(bindResult);
                }
            });
        }

        void TryRemoveBind(ActionReference action)
        {
            _inputManager.RemoveOverride(action).Wait(bindResult =>
            {
                if (bindResult.result != RebindingResult.Success)
                {
                    TryShowPopup(bindResult);
                }
            });
        }

        void ClearAllBindings()
        {
            // The confirmation is anchored at the reset button. After clearing, each row with a
            // returned container is redrawn, and the overrides are saved at once instead of on
            // close.
            _confirmPopup.Show("Hotkeys/Reset/Header", "Hotkeys/Reset/Description", _resetButton.MonoTransform.position, true, inputLevel: InputLevel.O_OptionsMenu).Wait(confirmed =>
            {
                if (confirmed)
                {
                    _inputManager.ClearAllOverrides();
                    foreach (KeyValuePair<ActionReference, IUIKeyBinding> kvp in _keyBinders)
                    {
                        if (_inputManager.TryGetOverride(kvp.Key, out var container))
                        {
                            SetupBindButton(kvp.Value, container);
                        }
                    }
                    _inputManager.SaveOverrides();
                }
            });
        }

        void TryShowPopup(RebindingResponse rebindResponse)
        {
            // Error popups appear at the affected row, or at screen centre when the action has no
            // row here.
            Vector3 position = _keyBinders.ContainsKey(rebindResponse.action) ? _keyBinders[rebindResponse.action].MonoTransform.position : new Vector3(Screen.width / 2f, Screen.height / 2f);
            switch (rebindResponse.result)
            {
                case RebindingResult.DuplicateBind:
                    {
                        // The duplicate message is comma-separated. The first item fills the
                        // conflict description, and each later item is an action name, localized
                        // with fallback, on its own line. For example, "X,A,B" gives the
                        // description for X, then lines for A and B.
                        List<string> message = rebindResponse.message.Split(',').ToList();
                        string inputAction = message[0];
                        message.RemoveAt(0);
                        string category = string.Join("\n", message.Select(x => _localizationHandler.TryGetText("Hotkeys/" + x, x)).ToArray());
                        string complexKey = $"{_localizationHandler.GetText("Hotkeys/Conflict/Description", inputAction)}\n{category}";
                        _confirmPopup.ShowDenyOnly("Hotkeys/Conflict/Header", complexKey, position, true, inputLevel: InputLevel.O_OptionsMenu);
                    }
                    break;
                case RebindingResult.CancelledByUser:
                    // The cancel reason becomes part of the error text key. Other non-success
                    // results show no popup.
                    _confirmPopup.ShowDenyOnly("Hotkeys/Error/Header", "Hotkeys/Error/" + rebindResponse.message, position, true, inputLevel: InputLevel.O_OptionsMenu);
                    break;
            }
        }

        public void OnContentOpened()
        {
            _inputManager.OnBindingChanged += HandleBindingChanged;
        }

        public void OnContentClosed()
        {
            // Overrides are saved before the rows are disposed, and clearing the map lets the next
            // Draw add every action again.
            _inputManager.SaveOverrides();
            _inputManager.OnBindingChanged -= HandleBindingChanged;
            foreach (var binding in _keyBinders)
            {
                binding.Value.Dispose();
            }

            _keyBinders.Clear();
        }
    }
}
