/*
 * Draws one research building as a tab in the research panel: SetBuilding applies faction styling,
 * portrait, name and description, greying the tab when no controlled instance was found, and
 * SetAsActive toggles the line drawn over the tab.
 */
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class ResearchMenuBuildingTabButton : MonoBehaviour
    {
        [Inject] ILocalizationHandler _localization;

        [SerializeField] UIImage _iconImage;
        [SerializeField] UITextMesh _name;
        [SerializeField] UITextMesh _description;
        [SerializeField] GameObject _tabCoverLine;
        [SerializeField] private Color _disabledTintColor = Color.white;
        [SerializeField] private Material _greyscaleMaterial;
        [SerializeField] private FactionUIController _factionUIController;
        /// <summary>
        /// Id of the building instance the tab stands for; -1 means none.
        /// </summary>
        private int _mapEntityId = -1;

        public void SetBuilding(IMapEntityBlueprint blueprint, int factionIndex, int mapEntityId = -1)
        {
            _factionUIController.SetFaction(factionIndex);
            _mapEntityId = mapEntityId;

            _iconImage.Sprite = blueprint.Portrait;
            _name.Text = _localization.GetText(blueprint.NameKey).White();
            _description.Text = _localization.GetText(blueprint.DescriptionKey);
            // Colour and material are reset before the greyed branch, so a button set up again for
            // an owned building loses any earlier greying.
            _iconImage.SpriteColor = Color.white;
            _iconImage.Material = null;
            if (mapEntityId < 0)
            {
                _name.Text = _localization.GetText(blueprint.NameKey).WarmStone();
                _iconImage.Material = _greyscaleMaterial;
                _iconImage.SpriteColor = _disabledTintColor;
            }
        }

        public void SetAsActive(bool active) { _tabCoverLine.SetActive(active); }
    }
}
