/*
 * Shows the currently chosen commander as a portrait, a tooltip and a localized short name in a
 * header. From construction on, it listens to the ArmyReferenceBuilder and redraws the whole
 * display on every change. It keeps no state beyond its settings and dependencies. Dispose removes
 * the listener.
 */
using UI = SongsOfConquest.Client.UI;
using Tooltip = SongsOfConquest.Client.Menu.Tooltip;
using Zenject;
using System;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Common.Localization;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
    public class CommanderPortrait : System.IDisposable
    {
        public class Settings
        {
            public Client.UI.UIButton Button = null;
            public Client.UI.IUITextMesh HeaderText = null;
        }

        private Settings _settings = null;
        private IWielderLookup _wielderLookup = null;
        private ArmyReferenceBuilder _armyReferenceBuilder = null;
        private ILocalizationHandler _localizationHandler = null;

        public CommanderPortrait(
            Settings settings,
            IWielderLookup factionLookup,
            ArmyReferenceBuilder armyReferenceBuilder,
            ILocalizationHandler localizationHandler
            )
        {
            _settings = settings ?? throw new System.ArgumentNullException(nameof(settings));
            _wielderLookup = factionLookup ?? throw new System.ArgumentNullException(nameof(factionLookup));
            _armyReferenceBuilder = armyReferenceBuilder ?? throw new System.ArgumentNullException(nameof(armyReferenceBuilder));
            _localizationHandler = localizationHandler ?? throw new System.ArgumentNullException(nameof(localizationHandler));

            // Disabled once here and never re-enabled, so the portrait is display-only and cannot
            // be clicked.
            _settings.Button.Interactable = false;
            _armyReferenceBuilder.OnChanged += HandleArmyChanged;
            // Called directly so the current commander appears without waiting for the first
            // change event.
            HandleArmyChanged();
        }

        private void HandleArmyChanged()
        {
            // Resolves the builder's commander reference to the full wielder, which supplies the
            // portrait, tooltip and name key.
            var wielder = _wielderLookup.Get( _armyReferenceBuilder.GetCommander() );

            // The sprite arrives asynchronously, while the tooltip and header update at once. For
            // a moment they can describe the new commander while the old portrait is still shown.
            wielder.LoadPortrait(Common.CommanderPortraitType.Default).Wait(x => _settings.Button.Sprite = x);
            _settings.Button.Tooltip = wielder.GetTooltip(_localizationHandler, true);
            _settings.HeaderText.Text = wielder.ShortNameKey.Localize(_localizationHandler);
        }

        public void Dispose()
        {
            _armyReferenceBuilder.OnChanged -= HandleArmyChanged;
        }
    }
    
    public class CommanderPortraitInstaller : MonoInstaller<CommanderPortraitInstaller>
    {
        [SerializeField] private Client.UI.UIButton _button = null;
        [SerializeField] private Client.UI.UITextMesh _headerText = null;

        /// <summary>
        /// Both serialized references go into a settings object that only CommanderPortrait can
        /// receive. NonLazy creates the portrait, and so runs its first redraw, when the container
        /// starts.
        /// </summary>
        public override void InstallBindings()
        {
            var menuSettings = new CommanderPortrait.Settings();
            menuSettings.Button = _button;
            menuSettings.HeaderText = _headerText;

            Container.Bind<CommanderPortrait.Settings>()
                .FromInstance(menuSettings)
                .AsSingle()
                .WhenInjectedInto<CommanderPortrait>();

            Container.BindInterfacesAndSelfTo<CommanderPortrait>()
                .AsSingle()
                .NonLazy();
        }
    }
}
