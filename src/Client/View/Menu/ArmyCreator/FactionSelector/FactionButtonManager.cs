/*
 * Builds the faction buttons once, in the constructor, and reports clicks as faction positions. It
 * walks every faction in the lookup and skips those whose FactionIndex is 0 or whose content
 * profile the debug settings exclude. For each remaining faction it makes a button with the banner
 * sprite, tooltip, optional team color and parent. A dictionary maps each button to its lookup
 * position, which HandleButtonClicked raises through OnFactionClicked.
 */
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.VisualDefinitions;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Localization;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.FactionSelector
{
    public class FactionButtonManager
    {
        public class Settings
        {
            public IUITransform ButtonParent = null;
        }

        /// <summary>
        /// Subscribers receive the faction's position in the lookup, which is the loop index i from
        /// the constructor, not the definition's FactionIndex.
        /// </summary>
        public System.Action<int> OnFactionClicked = null;

        private Settings _settings = null;
        private IFactionLookup _factionLookup = null;
        private ILocalizationHandler _localizationHandler = null;

        private UIButtonFactory _buttonFactory = null;
        private IClientSettings _clientSettings = null;

        private Dictionary<IUIButton, int> _buttons = null;

        public FactionButtonManager(
            Settings settings,
            IFactionLookup factionLookup,
            ILocalizationHandler localizationHandler,
            UIButtonFactory buttonFactory,
            IClientSettings clientSettings
            )
        {
            _settings = settings ?? throw new System.ArgumentNullException(nameof(settings));
            _factionLookup = factionLookup ?? throw new System.ArgumentNullException(nameof(factionLookup));
            _localizationHandler = localizationHandler ?? throw new System.ArgumentNullException(nameof(localizationHandler));
            _buttonFactory = buttonFactory ?? throw new System.ArgumentNullException(nameof(buttonFactory));
            _clientSettings = clientSettings ?? throw new System.ArgumentNullException(nameof(clientSettings));

            _buttons = new Dictionary<IUIButton, int>();
            
            // Example: with a FactionCount of 4, where position 0 has FactionIndex 0 and the rest
            // pass the profile check, buttons are made for positions 1, 2 and 3.
            for (int i = 0; i < _factionLookup.FactionCount;++i)
            {
                var definition = _factionLookup.GetFaction(i);

                if(definition.FactionIndex == 0)
                {
                    continue;
                }

                if (!clientSettings.Debug.ContentProfile.IsIncludedInProfile(definition.ContentProfile))
                {
                    continue;
                }

                var visualDefinition = _factionLookup.GetFactionVisualDefinition(definition);
                var button =_buttonFactory.Create();

                button.Sprite = visualDefinition.BannerSprite;
                button.Tooltip = definition.GetTooltip( _localizationHandler );
                // The prefab may lack a TeamColorController. When one is present, it is colored by
                // the definition's FactionIndex rather than by the loop position.
                var teamColorController = button.GetComponent<Client.MapEntities.TeamColorController>();
                if (teamColorController != null)
                {
                    teamColorController.Color = definition.FactionIndex;
                }

                button.Parent = settings.ButtonParent;

                // Keyed by button so that the single shared click handler can recover which
                // faction was clicked.
                _buttons.Add(button, i);

                button.OnClickedSelf += HandleButtonClicked;
            }
        }

        private void HandleButtonClicked(IUIButton button)
        {
            var faction = _buttons[button];
            OnFactionClicked.SafeInvoke( faction );
        }
    }
}
