/*
 * Declares one selectable troop purchase entry. It is configured through SetTroop, raises
 * OnSelected with itself and a selected flag, and exposes tooltip and transform anchors.
 */
using UnityEngine;
using SongsOfConquest.Client.Menu.Tooltip;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Client.Adventure
{
    public interface IPurchaseTroopsEntry : IUISelectableHolder
    {
        /// <summary>
        /// Passing the entry itself lets one handler serve many entries and tell them apart.
        /// </summary>
        delegate void SelectionCallback(IPurchaseTroopsEntry entry, bool selected);
        event SelectionCallback OnSelected;
        
        /// <summary>
        /// The lower-case name matches Unity's Component.transform, so a MonoBehaviour implementer
        /// satisfies it without extra code.
        /// </summary>
        Transform transform { get; }
        TroopReference TroopReference { get; }
        StaticTooltipLocation StaticTooltipLocation { get; }
        UITransform IntegrateTooltipable { get; }
        /// <summary>
        /// Team, faction, unit, upgrade, parent, recruitment pool and team color are all set in
        /// this one call.
        /// </summary>
        void SetTroop(int teamId, int factionIndex, int unitIndex,
            TroopUpgradeType upgradeType, int parentId, TroopParentType parentType,
            IRecruitmentPoolComponent recruitmentPool, int teamColorIndex);
        void RecalculateValues();
    }
}
