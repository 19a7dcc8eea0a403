// Stand-in for the deployment view drawn into the pre-battle image: keeps the spawn points and troops it is given, and a dropped troop moves when the validators allow it.
using System;
using System.Collections.Generic;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Deployment
{
    public class InMemoryDeploymentUIControllerFactory : IDeploymentUIControllerFactory
    {
        public InMemoryDeploymentUIController Last { get; private set; }

        public IDeploymentUIController Create(RawImage image, DeploymentTeam leftTeam, DeploymentTeam rightTeam, Func<int, bool> troopValidator, Func<int, int, bool> spawnPointValidator)
        {
            return Last = new InMemoryDeploymentUIController(troopValidator, spawnPointValidator);
        }
    }

    public class InMemoryDeploymentUIController : IDeploymentUIController
    {
        private readonly Func<int, bool> _troopValidator;
        private readonly Func<int, int, bool> _spawnPointValidator;

        public InMemoryDeploymentUIController(Func<int, bool> troopValidator, Func<int, int, bool> spawnPointValidator)
        {
            _troopValidator = troopValidator;
            _spawnPointValidator = spawnPointValidator;
        }

        public Action<int, bool> OnTroopHoverStart { get; set; }
        public Action OnTroopHoverEnd { get; set; }
        public Action<int, int> OnTroopSpawnpointChanged { get; set; }
        public MapFormat Map { get; private set; }
        public Dictionary<int, int2> Spawnpoints { get; } = new Dictionary<int, int2>();
        public Dictionary<int, int> Troops { get; } = new Dictionary<int, int>();
        public bool Interactable { get; private set; }
        public BattleSide ActiveTeam { get; private set; }
        public bool Disposed { get; private set; }

        // A troop dragged onto a spawn point.
        public void Drop(int troopId, int spawnpointId)
        {
            if (Interactable && Troops.ContainsKey(troopId) && Spawnpoints.ContainsKey(spawnpointId) && _troopValidator(troopId) && _spawnPointValidator(troopId, spawnpointId))
            {
                Troops[troopId] = spawnpointId;
                OnTroopSpawnpointChanged?.Invoke(troopId, spawnpointId);
            }
        }

        public bool Raycast(out int2 point, bool includePucks)
        {
            point = default;
            return false;
        }

        public void Clear()
        {
            Spawnpoints.Clear();
            Troops.Clear();
        }

        public void SetMap(MapFormat map) => Map = map;
        public void AddSpawnpoint(int id, BattleSide teamType, int2 point, TroopSpawnPointType type = TroopSpawnPointType.Normal) => Spawnpoints[id] = point;
        public void AddTroop(int id, BattleSide teamType, int spawnpointId, Color backgroundColor, TroopReference reference, int colorIndex, string text, bool hideDetails, bool isLocked) => Troops[id] = spawnpointId;
        public void ClearTroops() => Troops.Clear();
        public void Update(bool canBeInteractedWith) => Interactable = canBeInteractedWith;
        public void SetupNavigation(BattleSide activeTeam) => ActiveTeam = activeTeam;
        public void Dispose() => Disposed = true;
    }
}
