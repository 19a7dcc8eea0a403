/*
 * Drives the name banner at the top of the army creator, which is an input field inside a frame
 * that can be recolored. The container builds the banner once. It fills the field with the
 * player's nickname right away and starts listening for edits. UpdateLayout then switches between
 * two modes: a locked, localized side label tinted with the team 0 or team 1 color, or an editable
 * nickname on a neutral tint. Edits reach the social manager through HandleInputFieldChanged,
 * which is detached while a side label is written so the label cannot be sent as the nickname.
 */
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

using SocialPlatforms = Fennelia.SocialPlatforms;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
    public class ArmyCreatorBanner
    {
        public enum LayoutType
        {
            Attacker,
            Defender,
            Online
        }


        /// <summary>
        /// Scene references filled in by BannerInstaller below. InputField must be set before the
        /// banner is constructed, because the constructor writes to it at once.
        /// </summary>
        public class Settings
        {
            public IUITransform Transform = null;
            public IUITextMeshInputField InputField = null;
        }

        private Settings _settings = null;
        private SocialPlatforms.ISocialManager _socialManager = null;
        private ILocalizationHandler _localizationHandler = null;
        private Common.Gamestate.ITeamColorManifest _teamColorManifest = null;

        public ArmyCreatorBanner(
            Settings settings,
            SocialPlatforms.ISocialManager socialManager,
            ILocalizationHandler localizationHandler,
            Common.Gamestate.ITeamColorManifest teamColorManifest
            )
        {
            _settings = settings ?? throw new System.ArgumentNullException(nameof(settings));
            _socialManager = socialManager ?? throw new System.ArgumentNullException(nameof(socialManager));
            _localizationHandler = localizationHandler ?? throw new System.ArgumentNullException(nameof(localizationHandler));
            _teamColorManifest = teamColorManifest ?? throw new System.ArgumentNullException(nameof(teamColorManifest));

            // The value is written before the handler is attached, so seeding the field can never
            // call back into SetNickname.
            _settings.InputField.InputFieldValue = _socialManager.GetNickname();
            _settings.InputField.OnInputFieldChanged += HandleInputFieldChanged;
        }

        public void UpdateLayout(LayoutType layout)
        {
            switch (layout)
            {
                case LayoutType.Attacker:

                    _settings.InputField.Interactable = false;
                    // The handler is detached around this write so that the localized side label
                    // is never passed to SetNickname by the handler.
                    _settings.InputField.OnInputFieldChanged -= HandleInputFieldChanged;
                    _settings.InputField.InputFieldValue = "Common/Attacker".Localize(_localizationHandler);
                    _settings.InputField.OnInputFieldChanged += HandleInputFieldChanged;
                    _settings.InputField.Tooltip = null;
                    _settings.Transform.Recolor(_teamColorManifest.GetTeamColor(0), true);
                    _settings.InputField.TextColor = Color.white;

                    break;

                case LayoutType.Defender:

                    _settings.InputField.Interactable = false;
                    _settings.InputField.OnInputFieldChanged -= HandleInputFieldChanged;
                    _settings.InputField.InputFieldValue = "Common/Defender".Localize(_localizationHandler);
                    _settings.InputField.OnInputFieldChanged += HandleInputFieldChanged;
                    _settings.InputField.Tooltip = null;
                    _settings.InputField.TextColor = Color.white;
                    _settings.Transform.Recolor(_teamColorManifest.GetTeamColor(1), true);

                    break;

                case LayoutType.Online:

                    // Online is the only layout that can be editable, and only when the platform
                    // allows renaming. The handler stays attached here, unlike in the other two
                    // cases.
                    _settings.InputField.Interactable = _socialManager.CanSetNickname();
                    _settings.InputField.InputFieldValue = _socialManager.GetNickname();
                    _settings.InputField.Tooltip = new TooltipDescription("ArmyCreator/Banner/Online-Tooltip".Localize(_localizationHandler));
                    _settings.InputField.TextColor = Color.black;
                    _settings.Transform.Recolor(_teamColorManifest.NeutralColor, true);

                    break;
            }
        }

        /// <summary>
        /// Pushes the player's edits to the social manager, and does nothing when renaming is not
        /// allowed. An emptied field is not stored blank. Clearing the text to "" stores a
        /// generated random name, while any non-empty text is stored as typed.
        /// </summary>
        private void HandleInputFieldChanged(IUITextMeshInputField inputField)
        {
            if (!_socialManager.CanSetNickname())
            {
                return;
            }

            var name = inputField.InputFieldValue != "" ? 
                inputField.InputFieldValue :
                SocialPlatforms.BasicSocialManager.GetRandomPlayerName();

            _socialManager.SetNickname(name);
        }
    }
   
    public class BannerInstaller : MonoInstaller<BannerInstaller>
    {
        [SerializeField] private UITransform _transform = null;
        [SerializeField] private UITextMeshInputField _inputField = null;

        public override void InstallBindings()
        {
            var settings = new ArmyCreatorBanner.Settings();

            settings.Transform = _transform;
            settings.InputField = _inputField;

            // Scoped to ArmyCreatorBanner, so no other class in this container receives this
            // settings object.
            Container.Bind<ArmyCreatorBanner.Settings>()
                .FromInstance(settings)
                .AsSingle()
                .WhenInjectedInto<ArmyCreatorBanner>();

            // NonLazy builds the banner as soon as the container starts, so the field shows the
            // nickname before any layout is chosen.
            Container.BindInterfacesAndSelfTo<ArmyCreatorBanner>()
                .AsSingle()
                .NonLazy();
        }
    }
}
