using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Page of one wielder: name, faction, portrait and the wielder's tooltip text.
    /// </summary>
    public class WielderCodexContent : CodexContentPage
    {
        [SerializeField] private UIImage _portrait;

        [Inject] private IFactionLookup _factionLookup;

        private ICommanderDefinition _definition;

        public void SetDefinition(ICommanderDefinition definition)
        {
            ClearSections();
            _definition = definition;

            _header.Text = _localizationHandler.GetText(definition.NameKey);
            _description.Text = definition.GetTooltip(_localizationHandler, true).Text;
            AddSection(string.Empty, _localizationHandler.GetText(_factionLookup.GetFaction(definition.FactionIndex).NameKey));

            _portrait.Sprite = null;
            // The portrait may arrive later; by then the page can show another wielder or be gone.
            definition.LoadPortrait(CommanderPortraitType.Standard).Wait(sprite =>
            {
                if (this != null && _definition == definition)
                {
                    _portrait.Sprite = sprite;
                }
            });
        }
    }
}
