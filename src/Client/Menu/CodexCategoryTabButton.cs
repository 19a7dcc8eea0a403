/*
 * Draws one codex tab tied to a provider. SetCodexProvider stores the provider, sets the tooltip
 * to its localized NameKey, and picks the icon by matching that key against fixed category
 * strings. While the component is enabled, clicks on the underlying button are forwarded through
 * OnClicked with the stored provider. The tooltip text and icon are set once per SetCodexProvider
 * call.
 */
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Represents a single tab button that is locked into one ICodexProvider. The tooltip
    /// shows the provider's NameKey and the icon is chosen based on the provider key
    /// (e.g. Tutorial/CodexCategory/Tutorials).
    /// </summary>
    public class CodexCategoryTabButton : MonoBehaviour
    {
        [SerializeField]
        private UIButton _button;
        [SerializeField]
        private UIImage _icon;
        [SerializeField]
        private Sprite _tutorialsIcon;
        [SerializeField]
        private Sprite _wieldersIcon;
        [SerializeField]
        private Sprite _unitsIcon;
        [SerializeField]
        private Sprite _skillsIcon;
        [SerializeField]
        private Sprite _artifactsIcon;
        [SerializeField]
        private Sprite _spellsIcon;
        [SerializeField]
        private Sprite _buildingsIcon;
        [SerializeField]
        private Sprite _researchIcon;

        /// <summary>
        /// Null until SetCodexProvider runs, so a click before then invokes OnClicked with null.
        /// </summary>
        private ICodexProvider _provider;

        [Inject]
        private ILocalizationHandler _localizationHandler;

        public Action<ICodexProvider> OnClicked { get; set; }

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps exactly one handler attached
            // across repeated enable and disable cycles.
            _button.OnClicked += HandleButtonClicked;
        }

        private void OnDisable()
        {
            _button.OnClicked -= HandleButtonClicked;
        }

        public void SetCodexProvider(ICodexProvider provider)
        {
            _provider = provider;
            // The provider must be non-null, since its NameKey is read immediately.
            _button.Tooltip = new TooltipDescription(_localizationHandler.GetText(_provider.NameKey));
            // The raw key, not the localized text, selects the sprite, so the icon choice does not
            // change with the language.
            _icon.Sprite = GetSprite(provider.NameKey);
            _icon.SetNativeSize();
        }

        public void HandleButtonClicked()
        {
            OnClicked?.Invoke(_provider);
        }

        private Sprite GetSprite(string providerKey)
        {
            Sprite sprite = null;

            // This is an exact, case-sensitive string match. Any key outside these eight cases
            // leaves the sprite null; for example, "Tutorial/CodexCategory/Units " with a trailing
            // space matches nothing.
            switch (providerKey)
            {
                case "Tutorial/CodexCategory/Tutorials":
                    sprite = _tutorialsIcon;
                    break;
                case "Tutorial/CodexCategory/Wielders":
                    sprite = _wieldersIcon;
                    break;
                case "Tutorial/CodexCategory/Units":
                    sprite = _unitsIcon;
                    break;
                case "Tutorial/CodexCategory/Skills":
                    sprite = _skillsIcon;
                    break;
                case "Tutorial/CodexCategory/Artifacts":
                    sprite = _artifactsIcon;
                    break;
                case "Tutorial/CodexCategory/Spells":
                    sprite = _spellsIcon;
                    break;
                case "Tutorial/CodexCategory/Buildings":
                    sprite = _buildingsIcon;
                    break;
                case "Tutorial/CodexCategory/Research":
                    sprite = _researchIcon;
                    break;
            }

            return sprite;
        }
    }
}
