using System;
using System.Linq;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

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
        // Spawn points and troops are numbered by side: the side's index times SideIds plus the formation slot or troop index.
        private const int SideIds = 100;
        private static readonly int Slots = SongsOfConquest.Common.Constants.Battle.DEFAULT_MAP_SIZE.y;
        [Inject]
        private IDeploymentUIControllerFactory _controllerFactory;
        private IDeploymentUIController _controller;

        public Action<OnChangedPayload> OnChanged { get; set; }
        public Action<OnTroopHoveredPayload> OnTroopHovered { get; set; }

        public BattleTroopPlacementDefinition[] AttackerPlacements { get; private set; } = new BattleTroopPlacementDefinition[0];
        public BattleTroopPlacementDefinition[] DefenderPlacements { get; private set; } = new BattleTroopPlacementDefinition[0];

        public void Show(RawImage image, DeploymentTeam attacker, DeploymentTeam defender, MapFormat mapFormat, Func<BattleSide, bool> teamValidator)
        {
            // A new battle's troops start in formation order.
            Clear();
            _image = image;
            _teams[0] = attacker;
            _teams[1] = defender;
            _teamValidator = teamValidator;
            _image.gameObject.SetActive(true);
            _controller?.Dispose();
            _controller = _controllerFactory.Create(image, attacker, defender, TroopValidator, SpawnpointValidator);
            _controller.OnTroopSpawnpointChanged += HandleTroopSpawnpointChanged;
            _controller.OnTroopHoverStart += HandleTroopHoverStart;
            _controller.OnTroopHoverEnd += HandleTroopHoverEnd;
            _controller.SetMap(mapFormat);
            foreach (BattleSide side in new[] { BattleSide.Attacker, BattleSide.Defender })
            {
                for (int slot = 0; slot < Slots; slot++)
                {
                    Vector2Int position = SlotPosition(side, slot);
                    _controller.AddSpawnpoint(SideIndex(side) * SideIds + slot, side, new Unity.Mathematics.int2(position.x, position.y));
                }
            }
        }

        // The last placements stay, for a battle started after the menu hides (a quick battle).
        public void Hide()
        {
            _image?.gameObject.SetActive(false);
            _controller?.Dispose();
            _controller = null;
        }

        public void Update(bool canBeInteractedWith)
        {
            _canBeInteractedWith = canBeInteractedWith;
            _controller?.Update(canBeInteractedWith);
        }

        // Takes the troops off the view; their placements stay.
        public void ClearTroops()
        {
            _controller?.ClearTroops();
        }

        public void Clear()
        {
            ClearTroops();
            AttackerPlacements = new BattleTroopPlacementDefinition[0];
            DefenderPlacements = new BattleTroopPlacementDefinition[0];
            _teams[0] = null;
            _teams[1] = null;
        }

        // A side's troops stand where they were placed before (in formation order the first time).
        public void CreateTroopsFor(BattleSide side, bool showDetails)
        {
            DeploymentTeam team = side == BattleSide.Attacker ? _teams[0] : _teams[1];
            BattleTroopPlacementDefinition[] placements = PlacementsOf(side).Length == team.Troops.Length ? PlacementsOf(side) : team.Troops
                .Select((troop, index) => new BattleTroopPlacementDefinition { TroopIndex = index, Position = SlotPosition(side, index) })
                .ToArray();
            foreach (BattleTroopPlacementDefinition placement in placements)
            {
                _controller?.AddTroop(SideIndex(side) * SideIds + placement.TroopIndex, side, SideIndex(side) * SideIds + placement.Position.y, team.Color, team.Troops[placement.TroopIndex].Reference, team.ColorIndex, string.Empty, !showDetails, !_teamValidator(side));
            }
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
            _controller?.SetupNavigation(activeTeam);
        }

        private static int SideIndex(BattleSide side) => side == BattleSide.Attacker ? 0 : 1;

        private static BattleSide SideOf(int id) => id / SideIds == 0 ? BattleSide.Attacker : BattleSide.Defender;

        private static Vector2Int SlotPosition(BattleSide side, int slot)
        {
            return new Vector2Int(side == BattleSide.Attacker ? 0 : SongsOfConquest.Common.Constants.Battle.DEFAULT_MAP_SIZE.x - 1, slot);
        }

        private BattleTroopPlacementDefinition[] PlacementsOf(BattleSide side) => side == BattleSide.Attacker ? AttackerPlacements : DefenderPlacements;

        private bool TroopValidator(int troopId) => _canBeInteractedWith && _teamValidator(SideOf(troopId));

        // A troop may move only to a free spawn point of its own side.
        private bool SpawnpointValidator(int troopId, int spawnpointId)
        {
            BattleSide side = SideOf(troopId);
            Vector2Int position = SlotPosition(side, spawnpointId % SideIds);
            return SideOf(spawnpointId) == side && PlacementsOf(side).All(placement => placement.Position != position);
        }

        // A hovered troop is told with whether its details may be shown; the end of the hover with no troop.
        private void HandleTroopHoverStart(int troopId, bool detailsAreHidden)
        {
            DeploymentTeam team = _teams[SideIndex(SideOf(troopId))];
            OnTroopHovered?.Invoke(new OnTroopHoveredPayload { Troop = team?.Troops[troopId % SideIds], DetailsAreHidden = detailsAreHidden });
        }

        private void HandleTroopHoverEnd()
        {
            OnTroopHovered?.Invoke(new OnTroopHoveredPayload());
        }

        private void HandleTroopSpawnpointChanged(int troopId, int spawnpointId)
        {
            BattleSide side = SideOf(troopId);
            BattleTroopPlacementDefinition placement = PlacementsOf(side).FirstOrDefault(x => x.TroopIndex == troopId % SideIds);
            if (placement != null)
            {
                placement.Position = SlotPosition(side, spawnpointId % SideIds);
                OnChanged?.Invoke(new OnChangedPayload { IsValid = _teamValidator(side) });
            }
        }
    }
}
