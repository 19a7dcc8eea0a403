/*
 * Declares the troop deployment view and its factory. The factory builds a controller from a
 * render image, left and right teams, a one-int troop validator and a two-int spawn-point
 * validator. The controller takes a map, plus spawnpoints and troops keyed by int id. Callbacks
 * report hover start and end, and spawnpoint changes as an int pair.
 */
using System;
using Unity.Mathematics;

using UnityEngine;
using UnityEngine.UI;

using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common;

namespace SongsOfConquest.Client.Deployment
{
    public interface IDeploymentUIController : IDisposable
    {
        Action<int, bool> OnTroopHoverStart { get; set; }
        Action OnTroopHoverEnd { get; set; }
        Action<int, int> OnTroopSpawnpointChanged { get; set; }

        /// <summary>
        /// The bool result tells whether the raycast hit, and the out parameter carries the grid
        /// point that was hit.
        /// </summary>
        bool Raycast(out int2 point, bool includePucks);

        void Clear();

        void SetMap(MapFormat map);
        void AddSpawnpoint(int id, BattleSide teamType, int2 point, TroopSpawnPointType type = TroopSpawnPointType.Normal);

        void AddTroop(int id, BattleSide teamType, int spawnpointId, Color backgroundColor, TroopReference reference, int colorIndex, string text, bool hideDetails, bool isLocked);
        void ClearTroops();

        void Update(bool canBeInteractedWith);
        void SetupNavigation(BattleSide activeTeam);
    }

    public interface IDeploymentUIControllerFactory
    {
        IDeploymentUIController Create(RawImage image, DeploymentTeam leftTeam, DeploymentTeam rightTeam, Func<int, bool> troopValidator, Func<int, int, bool> spawnPointValidator);
    }
}
