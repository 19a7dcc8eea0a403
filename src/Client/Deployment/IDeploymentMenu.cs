/*
 * Declares a pre-battle deployment menu. Show takes a render image, the attacker and defender
 * teams, a map format and a per-side validator. Update is driven with an interaction flag.
 * Callbacks report changes with a validity flag and report hovered troops. Each side's placements
 * can be read back.
 */
using SongsOfConquest.Common.Map;
using System;
using SongsOfConquest.Common.Battle;
using UnityEngine.UI;
using SongsOfConquest.Common.Entities.Adventure;

namespace SongsOfConquest.Client.Deployment
{
    public interface IDeploymentMenu
    {
        Action<OnChangedPayload> OnChanged { get; set; }
        Action<OnTroopHoveredPayload> OnTroopHovered { get; set; }

        BattleTroopPlacementDefinition[] AttackerPlacements { get; }
        BattleTroopPlacementDefinition[] DefenderPlacements { get; }

        void Show(RawImage image, DeploymentTeam attacker, DeploymentTeam defender, MapFormat mapFormat, Func<BattleSide, bool> teamValidator);
        void Hide();

        void Update(bool canBeInteractedWith);
        void ClearTroops();
        void Clear();

        void CreateTroopsFor(BattleSide side, bool showDetails);
        void SetupNavigation(BattleSide activeTeam);
    }
}
