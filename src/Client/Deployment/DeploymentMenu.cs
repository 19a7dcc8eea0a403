using System;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Deployment
{
    // The pre-battle deployment: each side's troops stand in formation order on its own edge of the battle map,
    // and each change is checked by the menu's validator.
    public class DeploymentMenu : IDeploymentMenu
    {
        private readonly DeploymentTeam[] _teams = new DeploymentTeam[2];
        private Func<BattleSide, bool> _teamValidator;
        private RawImage _image;
        private bool _canBeInteractedWith;
        private BattleSide _activeTeam;

        public Action<OnChangedPayload> OnChanged { get; set; }
        public Action<OnTroopHoveredPayload> OnTroopHovered { get; set; }

        public BattleTroopPlacementDefinition[] AttackerPlacements { get; private set; } = new BattleTroopPlacementDefinition[0];
        public BattleTroopPlacementDefinition[] DefenderPlacements { get; private set; } = new BattleTroopPlacementDefinition[0];

        public void Show(RawImage image, DeploymentTeam attacker, DeploymentTeam defender, MapFormat mapFormat, Func<BattleSide, bool> teamValidator)
        {
            _image = image;
            _teams[0] = attacker;
            _teams[1] = defender;
            _teamValidator = teamValidator;
            _image.gameObject.SetActive(true);
        }

        public void Hide()
        {
            Clear();
            _image?.gameObject.SetActive(false);
        }

        public void Update(bool canBeInteractedWith)
        {
            _canBeInteractedWith = canBeInteractedWith;
        }

        public void ClearTroops()
        {
            AttackerPlacements = new BattleTroopPlacementDefinition[0];
            DefenderPlacements = new BattleTroopPlacementDefinition[0];
        }

        public void Clear()
        {
            ClearTroops();
            _teams[0] = null;
            _teams[1] = null;
        }

        public void CreateTroopsFor(BattleSide side, bool showDetails)
        {
            DeploymentTeam team = side == BattleSide.Attacker ? _teams[0] : _teams[1];
            int column = side == BattleSide.Attacker ? 0 : SongsOfConquest.Common.Constants.Battle.DEFAULT_MAP_SIZE.x - 1;
            BattleTroopPlacementDefinition[] placements = team.Troops
                .Select((troop, index) => new BattleTroopPlacementDefinition { TroopIndex = index, Position = new Vector2Int(column, index * 2) })
                .ToArray();
            if (side == BattleSide.Attacker)
            {
                AttackerPlacements = placements;
            }
            else
            {
                DefenderPlacements = placements;
            }
            // Only the side being placed reports its placement; the other side is shown as scouted.
            if (_teamValidator(side))
            {
                OnChanged?.Invoke(new OnChangedPayload { IsValid = true });
            }
        }

        public void SetupNavigation(BattleSide activeTeam)
        {
            _activeTeam = activeTeam;
        }
    }
}
