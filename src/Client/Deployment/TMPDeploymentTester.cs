/*
 * Renders a hand-built battle deployment into a RawImage for testing. The installer binds the
 * serialized image and renderer settings, then eagerly creates the nested behaviour. That
 * behaviour gets both of those values and an ITroopLookup from the container. On Initialize it
 * builds two teams and a 13 by 9 map with a few decoration and elevation cells set. It adds four
 * tower spawn points and one troop, then shows the renderer's texture in the image.
 */
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Map;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Deployment
{
    public class TMPDeploymentTester : MonoInstaller<TMPDeploymentTester>
    {
        [SerializeField]
        private RawImage _image;

        [SerializeField]
        private DeploymentRenderer.Settings _settings;

        public override void InstallBindings()
        {
            Container.BindInstance(_image).AsSingle();
            Container.BindInstance(_settings).AsSingle();
            Container.BindInterfacesAndSelfTo<TMPDeploymentTesterBehavior>().AsSingle().NonLazy();
        }

        /// <summary>
        /// Private and bound only by this installer. NonLazy plus IInitializable means Initialize
        /// runs once, when the container starts.
        /// </summary>
        private class TMPDeploymentTesterBehavior : IInitializable
        {
            private readonly DeploymentRenderer.Settings _settings;
            private readonly ITroopLookup _troopLookup;
            private readonly RawImage _image;
            private DeploymentRenderer _renderer;

            public TMPDeploymentTesterBehavior(DeploymentRenderer.Settings settings, ITroopLookup troopLookup, RawImage image)
            {
                _settings = settings;
                _troopLookup = troopLookup;
                _image = image;
            }

            public void Initialize()
            {
                // The two teams use ids 0 and 1 with different colours, colour indexes and faction
                // indexes, and are handed to the renderer constructor below.
                DeploymentTeam t0 = new()
                {
                    Id = 0,
                    Color = Color.blue,
                    ColorIndex = 0,
                    FactionIndex = 0
                };
                DeploymentTeam t1 = new()
                {
                    Id = 1,
                    Color = Color.magenta,
                    ColorIndex = 1,
                    FactionIndex = 1
                };
                _renderer = new(_settings, t0, t1);

                MapFormat map = new(13, 9);
                // The map contents are flat arrays indexed by a single integer, so each assignment
                // changes one cell's decoration or elevation value.
                map.Contents.DecorationsArray[20] = 2;
                map.Contents.ElevationsArray[32] = 1;
                map.Contents.ElevationsArray[60] = 2;
                map.Contents.ElevationsArray[59] = 1;
                map.Contents.ElevationsArray[61] = 3;
                _renderer.SetMap(map);

                // Spawn point ids 0 to 3 are distinct and alternate between CommanderOne and
                // CommanderTwo, two towers per side.
                _renderer.AddSpawnpoint(0, BattleSide.CommanderOne, new(0, 4), TroopSpawnPointType.Tower);
                _renderer.AddSpawnpoint(1, BattleSide.CommanderTwo, new(12, 6), TroopSpawnPointType.Tower);
                _renderer.AddSpawnpoint(2, BattleSide.CommanderOne, new(7, 4), TroopSpawnPointType.Tower);
                _renderer.AddSpawnpoint(3, BattleSide.CommanderTwo, new(8, 4), TroopSpawnPointType.Tower);

                // A single troop for CommanderOne built from the troop lookup and a default-valued
                // TroopReference, coloured green.
                _renderer.AddTroop(0, BattleSide.CommanderOne, 0, Color.green, _troopLookup, new TroopReference(0, 0, 0, default), 0, "derp", true, false);

                // Assigned last, after the map, spawn points and troop have been given to the
                // renderer.
                _image.texture = _renderer.texture;
            }
        }
    }
}
