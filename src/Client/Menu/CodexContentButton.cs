/*
 * Shows one codex content entry. Set stores the definition and writes its localized name, colored
 * if the definition asks for it. A click on the inner button is forwarded through OnClicked
 * together with this button and the stored definition.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// A clickable UI element representing a single content entry within a Codex category section.
    /// </summary>
    public class CodexContentButton : MonoBehaviour
    {
        [SerializeField]
        private UITextMesh _text;
        [SerializeField]
        private UIButton _button;

        private CodexCategoryContentDefinition _definition;

        [Inject]
        private ILocalizationHandler _localizationHandler;

        public Action<CodexContentButton, CodexCategoryContentDefinition> OnClicked { get; set; }

        public void Set(CodexCategoryContentDefinition definition)
        {
            _definition = definition;
            string name = _localizationHandler.GetText(_definition.NameKey);
            // ContentColor is applied only when HasContentColor is true; otherwise the localized
            // text is shown unchanged.
            if (_definition.HasContentColor)
            {
                name = name.Color(_definition.ContentColor);
            }
            _text.Text = name;
        }

        private void OnEnable()
        {
            _button.OnClicked += HandleButtonClicked;
        }

        private void OnDisable()
        {
            _button.OnClicked -= HandleButtonClicked;
        }

        private void HandleButtonClicked()
        {
            // If Set has not yet run, the definition passed here is null.
            OnClicked?.Invoke(this, _definition);
        }
    }
}
