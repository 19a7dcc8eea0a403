/*
 * Fills one UI entry for a defence tower map entity. Setup looks up the entity's blueprint through
 * the adventure facade, localizes the tower's name and a level-specific intro text, and sets the
 * icon's portrait, material and color depending on whether the tower is pillaged. It then packs
 * these values, the blueprint's garrison component and the owning faction id into a
 * DefenceTowerDetails object for the tooltip area. The injected fields are read inside Setup, so
 * they must be filled before it is called.
 */
using Fennelia.Core;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class DefenceTowerEntry : MonoBehaviour
    {
        [SerializeField] private UIImage _icon;
        [SerializeField] private UIImage _tooltipArea;

        [SerializeField] private Material _pillagedMaterial;
        [SerializeField] private Material _normalMaterial;
        [SerializeField] private TeamColorUINode _teamColorNode;
        [SerializeField] private Color _pillageTint;

        [Inject] private IClientAdventureFacade _facade;
        [Inject] private ILocalizationHandler _localizationHandler;
        [Inject] private IFactionLookup _factionLookup;

        public void Setup(IMapEntity mapEntity)
        {
            // Moves the entry ahead of the other children of the same parent.
            transform.SetAsFirstSibling();
            IMapEntityBlueprint blueprint = _facade.MapEntities.GetBlueprint(mapEntity.BlueprintId);
            string name = _localizationHandler.GetText(blueprint.NameKey);

            int level = mapEntity.GetLevel();
            int factionId = _facade.MapEntities.GetOwningFactionId(mapEntity.Id);
            bool isPillaged = mapEntity.GetIsPillaged();

            // The key is built from the level. For example, level 2 reads
            // "Adventure/TroopManagementMenu/DefendingTowerLevel2IntroText".
            string introText = _localizationHandler.GetText($"Adventure/TroopManagementMenu/DefendingTowerLevel{level}IntroText");

            _icon.Sprite = blueprint.GetPortrait(mapEntity.GetLevel());

            _icon.Material = isPillaged ? _pillagedMaterial : _normalMaterial;

            // A pillaged tower gets a fixed tint on its sprite. Otherwise the team color node
            // takes the color of the local team in control, not that of the owning faction.
            if (isPillaged)
                _icon.SpriteColor = _pillageTint;
            else
                _teamColorNode.Color = _facade.Teams.LocalTeamInControl.Color;

            GarrisonComponent garrisonComp = blueprint.GetComponentBlueprint<GarrisonComponent>();

            // An empty string is passed, so troopIcon holds only what AppendTroopIcon adds.
            string troopIcon = UITextMeshExtensions.AppendTroopIcon("");

            DefenceTowerDetails defenceTowerDetails = new()
            {
                Header = name,
                Level = level,
                IntroText = introText,
                GarrisonComp = garrisonComp,
                FactionLookup = _factionLookup,
                TroopIcon = troopIcon,
                FactionId = factionId,
                IsPillaged = isPillaged
            };

            _tooltipArea.SetDetails(defenceTowerDetails);
        }
    }
}
