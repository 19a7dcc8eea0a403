/*
 * Shows one button per commander of the army's current faction and lets the player pick one. It
 * follows the ArmyReferenceBuilder. On each change it rebuilds the buttons only when the faction
 * differs from the one it last built for, then re-enables every button and disables the one
 * matching the chosen commander. Buttons are created in the order GetByFaction returns wielders,
 * and the index lookup for the chosen commander depends on that order. Zenject calls Initialize
 * after construction, which subscribes and does the first build. Dispose removes the subscription
 * and disposes the current buttons.
 */
using System.Linq;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Gamestate.Commander;
using SongsOfConquest.Common.Localization;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
    public class CommanderPicker : System.IDisposable, IInitializable
    {
        public class Settings
        {
            public IUITransform ButtonParent = null;
        }

        private Settings _settings = null;
        private IFactionLookup _factionLookup = null;
        private readonly IWielderLookup _wielderLookup = null;
        private ArmyReferenceBuilder _armyReferenceBuilder = null;
        private ILocalizationHandler _localizationHandler = null;
        private UIButtonFactory _buttonFactory = null;
        private List<IUIButton> _buttons = null;

        /// <summary>
        /// Starts at -1 so that the first HandleArmyChanged sees any other faction index as a
        /// change and builds the buttons.
        /// </summary>
        private int _lastFaction = -1;

        [Inject]
        public CommanderPicker(
            Settings settings,
            IFactionLookup factionLookup,
            IWielderLookup wielderLookup,
            ArmyReferenceBuilder armyReferenceBuilder,
            ILocalizationHandler localizationHandler,
            UIButtonFactory buttonFactory
            )
        {
            _settings = settings ?? throw new System.ArgumentNullException(nameof(settings));
            _factionLookup = factionLookup ?? throw new System.ArgumentNullException(nameof(factionLookup));
            _wielderLookup = wielderLookup ?? throw new System.ArgumentNullException(nameof(wielderLookup));
            _armyReferenceBuilder = armyReferenceBuilder ?? throw new System.ArgumentNullException(nameof(armyReferenceBuilder));
            _localizationHandler = localizationHandler ?? throw new System.ArgumentNullException(nameof(localizationHandler));
            _buttonFactory = buttonFactory ?? throw new System.ArgumentNullException(nameof(buttonFactory));
        }

        public void Initialize()
        {
            _armyReferenceBuilder.OnChanged += HandleArmyChanged;
            // Called once directly so the buttons exist and reflect the current commander before
            // any change event arrives.
            HandleArmyChanged();
        }

        private void HandleArmyChanged()
        {
            if(_lastFaction != _armyReferenceBuilder.GetFaction())
            {
                _lastFaction = _armyReferenceBuilder.GetFaction();
                HandleFactionChanged(_lastFaction);
            }

            // Re-enabling every button first clears the disabled state left on the previously
            // chosen commander.
            foreach(var button in _buttons)
            {
                button.Interactable = true;
            }

            // The chosen commander's button is the one left disabled.
            int chosen = _wielderLookup.GetByFaction(_lastFaction).ToList().FindIndex(x => new CommanderReference(x).Equals(_armyReferenceBuilder.GetCommander()));
            // FindIndex returns -1 when the commander is not among this faction's wielders, which
            // leaves every button enabled. A match at position 2 disables _buttons[2], and this
            // works only because the buttons were created in the same enumeration order.
            if (chosen >= 0) _buttons[chosen].Interactable = false;
        }

        private void HandleFactionChanged(int factionIndex)
        {
            // The previous faction's buttons are destroyed as children of the parent before the
            // list is replaced, so only the new faction's buttons remain.
            _settings.ButtonParent.DestroyAllChildren();

            var faction = _factionLookup.GetFactionVisualDefinition(factionIndex);

            _buttons = new List<IUIButton>();

            foreach(var wielder in _wielderLookup.GetByFaction( factionIndex ))
            {
                var button = _buttonFactory.Create();

                _buttons.Add(button);

                // The portrait loads asynchronously and the sprite is set in the callback. Until
                // the callback runs, the button keeps whatever sprite it already had.
                wielder.LoadPortrait(Common.CommanderPortraitType.Default).Wait(x => button.Sprite = x);
                button.Tooltip = wielder.GetTooltip(_localizationHandler, true);
                button.Parent = _settings.ButtonParent;

                // Each foreach iteration has its own wielder variable, so each lambda sets its own
                // commander. If setting the commander raises OnChanged, HandleArmyChanged then
                // disables this button.
                button.OnClickedSelf += (b) => 
                {
                    _armyReferenceBuilder.SetCommander(new CommanderReference(wielder));
                };

                button.Recolor(faction.ComplementaryColors, true);
            }
        }

        public void Dispose()
        {
            _armyReferenceBuilder.OnChanged -= HandleArmyChanged;
            // The list holds only the latest faction's buttons. Earlier ones were removed through
            // DestroyAllChildren when the faction changed.
            _buttons.ForEach(b => b.Dispose());
        }
    }

    public class CommanderPickerInstaller : MonoInstaller<CommanderPickerInstaller>
    {
        [SerializeField] private Client.UI.UITransform _buttonParent = null;

        [Space]

        [SerializeField] private GameObject _buttonPrefab = null;

        public override void InstallBindings()
        {
            var settings = new CommanderPicker.Settings();
            settings.ButtonParent = _buttonParent;

            Container.Bind<CommanderPicker.Settings>()
                .FromInstance(settings)
                .AsSingle()
                .WhenInjectedInto<CommanderPicker>();

            // This factory instantiates the button prefab and is visible only to CommanderPicker.
            // FactionButtonManagerInstaller registers a separate factory for its own class.
            Container.BindFactory<IUIButton, UIButtonFactory>()
                .To<UIButton>()
                .FromComponentInNewPrefab(_buttonPrefab)
                .WhenInjectedInto<CommanderPicker>();
                
            Container.BindInterfacesAndSelfTo<CommanderPicker>()
                .AsSingle()
                .NonLazy();
        }
    }
}
