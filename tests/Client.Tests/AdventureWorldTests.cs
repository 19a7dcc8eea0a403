using System.Linq;
using System.Reflection;
using EnginePlayer;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.Adventure.AsyncOperations.Utils;
using Fennelia.AtmosphereNS;
using Fennelia.Cartography;
using Fennelia.Pathfinding;
using SongsOfConquest.Client.Animation.Internal;
using SongsOfConquest.Client.AtmosphereNS;
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.Grid;
using SongsOfConquest.Client.MapEntities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Adventure.Map.Provider;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class AdventureWorldTests
    {
        private static T Resolve<T>()
        {
            return Object.FindObjectOfType<SceneContext>().Container.Resolve<T>();
        }

        [Fact]
        public void LocalQuickPlayBuildsTheMatchFromPresetsAndOpensTheAdventure()
        {
            Host host = new Host();
            host.Frames(2);
            var project = ProjectContext.Instance.Container;
            var town = new MapEntityBlueprint(40, "MapEntities/Town/Name", MapEntityCategory.Town);
            project.Resolve<MapEntityManifest>().Add(town);
            var map = new MapFormat(16, 16);
            map.Metadata.Size = new Vector2Int(16, 16);
            map.Metadata.Image = new ImageData { Texture = new Texture2D(16, 16) };
            map.Metadata.Teams.Add(new MapFormat.AdventureMapMetadata.TeamSlot());
            map.Metadata.Teams.Add(new MapFormat.AdventureMapMetadata.TeamSlot());
            map.Contents.MapEntities.Add(new MapEntityFormat(4, 5, town.Id));
            var data = new MapProviderData { name = "Maps/Quick", path = "quick", type = MapProviderType.Internal };
            project.Resolve<AdventureMapProvider>().Add(data, map.Metadata, map);
            var presets = new QuickPlaySettings
            {
                Players = new[]
                {
                    new QuickPlayPlayerSettings { TeamId = 0, Color = 3, Name = "Lobby/Me", AiMode = QuickPlayAiMode.Human, StartingWielder = CommanderReference.Random },
                    new QuickPlayPlayerSettings { TeamId = 1, Color = 5, Name = "Lobby/Them", AiMode = QuickPlayAiMode.Fair, StartingWielder = CommanderReference.Random, FactionIndex = 1 },
                },
            };

            Resolve<IMenuSystem>().SceneLoader.StartAsyncOperation(x =>
            {
                x.Bind<MapProviderData>().FromInstance(data).AsSingle();
                x.Bind<LevelStartInfo>().FromInstance(new LevelStartInfo()).AsSingle();
                x.Bind<QuickPlaySettings>().FromInstance(presets).AsSingle();
                x.Bind<IAdventureGamePostProcessor>().FromInstance(null).AsSingle();
                x.BindInterfacesAndSelfTo<AOLocalQuickPlay>().AsSingle();
            }, true);
            host.Frames(120);

            var state = Object.FindObjectsOfType<SceneContext>().Select(c => c.Container.TryResolve<InMemoryAdventureFacade>()).Single(x => x != null);
            Assert.Equal(new[] { 0, 1 }, state.Teams.All.Select(t => t.Id).OrderBy(x => x).ToArray());
            Assert.Equal(1, state.Teams.All.Single(t => t.Id == 1).FactionIndex);
            Assert.Contains(state.MapEntities.All, x => x.Position == new Vector2Int(4, 5));
            Assert.Equal(2, state.State.Round.Turns.Count);
        }

        [Fact]
        public void GridSetDrawsTheEnabledRenderersAndTheRangedAreaTellsInsideFromOutside()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var context = Object.FindObjectOfType<SceneContext>();
            var settings = (GridSettings)typeof(GridInstaller).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(context.ScriptableObjectInstallers.OfType<GridInstaller>().Single());
            settings.movementRange.sprite.enabled = true;
            settings.movementRange.sprite.type = GridSpriteType.Filled;
            settings.movementRange.range.enabled = true;
            var grid = context.Container.Resolve<IGrid>();
            var area = Enumerable.Range(2, 5).SelectMany(x => Enumerable.Range(2, 5).Select(y => new int2(x, y))).ToArray();

            grid.Set(new int2(4, 4), area, GridType.MovementRange);
            host.Frames(1);

            Assert.Equal(25, Object.FindObjectsOfType<SpriteRenderer>().Count(r => r.gameObject.name == "Grid Sprite" && r.gameObject.activeInHierarchy));
            Assert.Contains(Object.FindObjectsOfType<LineRenderer>(), r => r.gameObject.name == "Range Outline");
            Assert.True(grid.IsPointInArea(area, new int2(4, 4)));
            Assert.False(grid.IsPointInArea(area, new int2(9, 4)));
        }

        [Fact]
        public void PathLineSplitsThisTurnsReachFromTheNextAndCountsTurns()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var paths = Resolve<_6_GameLogicLayer.Battle.Client.PathRenderer.IPathRenderer>();
            var path = Enumerable.Range(0, 8).Select(i => new PathNode(new int2(i, 3), i * 2)).ToArray();

            paths.Draw(path, 5, 4, path[2], path[7]);

            var lines = Object.FindObjectsOfType<LineRenderer>().Where(l => l.gameObject.name == "Path" && l.transform.parent.name != "LineTarget").ToArray();
            Assert.Equal(new[] { 3, 6 }, lines.Select(l => l.positionCount).OrderBy(x => x).ToArray());
            var ends = Object.FindObjectsOfType<_6_GameLogicLayer.Battle.Client.PathRenderer.PathDestination>().Where(d => d.gameObject.activeSelf).ToArray();
            Assert.Equal(new[] { 0, 3 }, ends.Select(d => d.TurnCount).OrderBy(x => x).ToArray());
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy).SetValue(target, value);
        }

        // A map entity whose view blueprint holds the prefab, with its components, added to the state; returns the view the map built.
        private static GameObject PlaceOnMap(InMemoryAdventureFacade facade, GameObject prefab, byte x, byte y, params object[] components)
        {
            var blueprint = new MapEntityBlueprint(70, "MapEntities/" + prefab.name + "/Name", MapEntityCategory.Building);
            blueprint.AddComponentBlueprint(new ViewComponent { _defaultPrefab = prefab });
            facade.MapEntitiesState.Blueprints[blueprint.Id] = blueprint;
            var entity = (MapEntity)facade.MapEntities.CreateState(new MapEntityFormat(x, y, blueprint.Id), -1);
            foreach (var component in components)
            {
                entity.AddComponent(component);
            }
            facade.MapEntities.AddState(entity);
            return Resolve<SongsOfConquest.Client.Entities.IMapEntityViewManager>().GetView(entity.Id).gameObject;
        }

        [Fact]
        public void AClaimedTownWavesItsFlagWhileTheNeutralMillsHangsAndItsSailsAndSmokeTurn()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            Sprite Flag(string owner) => host.Find(owner + "(Clone)/Flag").GetComponent<SpriteRenderer>().sprite;
            Sprite Sails() => host.Find("Mill(Clone)/Sails").GetComponent<SpriteMesh>().Sprite;
            Sprite Smoke() => host.Find("Mill(Clone)/Smoke").GetComponent<Image>().sprite;
            Sprite townFlag = Flag("Town"), millFlag = Flag("Mill"), sails = Sails(), smoke = Smoke();

            host.Frames(12);
            Assert.NotSame(townFlag, Flag("Town"));
            Assert.Same(millFlag, Flag("Mill"));
            Assert.NotSame(sails, Sails());
            Assert.NotSame(smoke, Smoke());
        }

        [Fact]
        public void TheTownsLightTheirLanternsAtNightAndTheConsoleOverridesTheTimeOfDay()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            Assert.Contains("Current: time 1, wind 0.3, rain 0, thunder 0 (not overriden)", host.Execute("adv-log-atmosphere"));
            Assert.Contains("Pennants", host.Dump());
            Assert.DoesNotContain("Lanterns", host.Dump());

            host.Execute("adv-time 0");
            Assert.Contains("(overridden)", host.Execute("adv-log-atmosphere"));
            Assert.Contains("Lanterns", host.Dump());
            Assert.DoesNotContain("Pennants", host.Dump());

            host.Execute("adv-reset-atmosphere");
            Assert.Contains("Pennants", host.Dump());
            Assert.DoesNotContain("Lanterns", host.Dump());
        }

        [Fact]
        public void TheKeepLeansToTheCameraAndTheLanternsFlickerAtNight()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            float pitch = Mathf.Min(host.Find("Camera").transform.rotation.eulerAngles.x, 55f);
            Assert.Equal(pitch, host.Find("Town(Clone)/Level1/Keep").transform.rotation.eulerAngles.x, 3);

            host.Execute("adv-time 0");
            Light lanterns = host.Find("Town(Clone)/NightLights/Lanterns").GetComponent<Light>();
            var intensities = new System.Collections.Generic.HashSet<float>();
            for (int i = 0; i < 10; i++)
            {
                host.Frames(3);
                intensities.Add(lanterns.intensity);
            }
            Assert.True(intensities.Count > 5);
            Assert.All(intensities, x => Assert.InRange(x, 0.8f - 0.3f, 0.8f + 0.3f));
        }

        // Through the skirmish lobby the scene loader loads the adventure, and the music player plays the map's music for the local team's faction.
        [Fact]
        public void MusicFollowsTheSceneAndTheLocalFaction()
        {
            Host host = new Host();
            host.Frames(2);
            foreach (string line in new[]
            {
                "click MainMenuInstaller/SkirmishButton/_button", "frames 30", "click LobbyNavigation/_mapTypeMenu/_allMapsButton/_button", "frames 5",
                "click LevelContainer/EntryPrefab(Clone)/_button/_button", "click LobbyMapSettingsMenuInstaller/SelectButton/_button",
                "click ContentParent/PlayerEntryPrefab(Clone)/_takeTeamButton/_button", "click ContentParent/PlayerEntryPrefab(Clone)/_factionButton/_button",
                "click IconDropdown/_itemContainer/Arleon", "click LobbyMenuButtonsInstaller/StartGameButton/_button", "frames 200",
            })
            {
                host.Execute(line);
            }

            Assert.Equal("Music: Dark (Default), faction: Arleon", host.Execute("adv-music"));
        }

        [Fact]
        public void MapObjectsShowTheirArtByLevelAndBrokenStateAsTheStateChanges()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var prefab = new GameObject("Shrine");
            prefab.SetActive(false);
            prefab.AddComponent<LevelController>();
            prefab.AddComponent<IsBrokenController>();
            var tower = new GameObject("Level2").AddComponent<LevelNode>();
            SetField(tower, "_visibleAtLevels", new[] { 2, 3 });
            tower.transform.SetParent(prefab.transform);
            new GameObject("Tower").transform.SetParent(tower.transform);
            var ruin = new GameObject("Ruin").AddComponent<IsBrokenNode>();
            ruin.transform.SetParent(prefab.transform);
            var rubble = new GameObject("Rubble");
            rubble.transform.SetParent(ruin.transform);
            rubble.SetActive(false);
            var level = new EntityLevel { MaxLevel = 3 };
            var broken = new EntityIsBroken();
            var view = PlaceOnMap(facade, prefab, 8, 9, level, broken);
            GameObject Art(string name) => view.GetComponentsInChildren<Transform>(true).Single(t => t.name == name).gameObject;
            Assert.False(Art("Tower").activeSelf);

            level.SetLevel(2);
            broken.SetIsBroken(true);
            host.Frames(120);
            Assert.True(Art("Tower").activeSelf);
            Assert.True(Art("Rubble").activeSelf);
            broken.SetIsBroken(false);
            level.SetLevel(1);
            host.Frames(120);
            Assert.False(Art("Tower").activeSelf);
            Assert.False(Art("Rubble").activeSelf);
            Assert.Equal(new int2(8, 9), Resolve<ICartographyConverter>().WorldToPoint(view.transform.position));
        }

        [Fact]
        public void MapObjectsShowTheirClaimTheirTeamsAddOnsAndTheirGroundTheme()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            facade.Teams.Create(InMemoryAdventureFacade.FirstNeutralTeamId, 0, 0, "Neutral", null, 0);
            var prefab = new GameObject("Mill");
            prefab.SetActive(false);
            prefab.AddComponent<ClaimedController>();
            prefab.AddComponent<AddonController>();
            prefab.AddComponent<GroundThemeController>();
            var flag = new GameObject("Flag");
            flag.transform.SetParent(prefab.transform);
            var clips = ScriptableObject.CreateInstance<SongsOfConquest.Client.View.Animation.SpriteAnimation>();
            SetField(clips, "_clips", new[] { "Off", "On" }.Select(n => new SongsOfConquest.Client.View.Animation.SpriteAnimationClip { Name = n }).ToList());
            flag.AddComponent<SongsOfConquest.Client.View.Animation.SpriteAnimator>().Animation = clips;
            flag.AddComponent<ClaimedAnimationNode>();
            var addon = new GameObject("Addon").AddComponent<AddonNode>();
            addon.transform.SetParent(prefab.transform);
            new GameObject("Dock").transform.SetParent(addon.transform);
            foreach (var faction in new[] { FactionTypes.Arleon, FactionTypes.Barya })
            {
                var ground = new GameObject("Ground" + faction).AddComponent<GroundThemeNode>();
                SetField(ground, "_factions", new[] { faction });
                ground.transform.SetParent(prefab.transform);
            }
            var claim = new ClaimableComponent();
            claim.SetClaimedTeam(InMemoryAdventureFacade.FirstNeutralTeamId);
            var view = PlaceOnMap(facade, prefab, 6, 9, claim);
            GameObject Art(string name) => view.GetComponentsInChildren<Transform>(true).Single(t => t.name == name).gameObject;
            string Clip() => Art("Flag").GetComponent<SongsOfConquest.Client.View.Animation.SpriteAnimator>().CurrentClipName;
            host.Frames(1);
            Assert.True(Art("GroundArleon").activeSelf);
            Assert.False(Art("GroundBarya").activeSelf);

            claim.SetClaimedTeam(0);
            host.Frames(1);
            Assert.Equal("On", Clip());
            Assert.False(Art("Dock").activeSelf);
            claim.SetClaimedTeam(InMemoryAdventureFacade.FirstNeutralTeamId);
            host.Frames(1);
            Assert.Equal("Off", Clip());
        }

        [Fact]
        public void GateOpensForTheCommanderSteppingOntoItAndClosesWhenItStepsOff()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var prefab = new GameObject("Gate");
            prefab.SetActive(false);
            prefab.AddComponent<SongsOfConquest.Client.Gates.GateController>();
            var gate = PlaceOnMap(facade, prefab, 5, 7).GetComponent<SongsOfConquest.Client.Gates.GateController>();
            var door = (Transform)typeof(SongsOfConquest.Client.Gates.GateController).GetField("_eastDoor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gate);
            int commanderId = facade.Commanders.GetForTeam(0)[0].Id;

            facade.CommandsState.MoveCommander(commanderId, new[] { new Vector2Int(5, 6), new Vector2Int(5, 7) });
            host.Frames(60);
            Assert.InRange(door.localEulerAngles.y, 113f, 115f);
            facade.CommandsState.MoveCommander(commanderId, new[] { new Vector2Int(5, 8) });
            host.Frames(100);
            Assert.InRange(Mathf.DeltaAngle(door.localEulerAngles.y, 0f), -1f, 1f);
        }

        [Fact]
        public void CrittersOfASpotWanderWithinItsRange()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
            SetField(Resolve<SongsOfConquest.Client.NPC.INPCDefinition>(), "_pig", new SongsOfConquest.Client.NPC.NPCDefinition.AnimationSet { movementSpeed = new float2(1f, 1f), sprites = new[] { sprite } });
            var prefab = new GameObject("CritterSpot");
            prefab.SetActive(false);
            SetField(prefab.AddComponent<SongsOfConquest.Client.NPC.NPCInstaller>(), "_maxDistanceFromOrigin", 1.5f);
            prefab.AddComponent<LevelController>();
            var node = new GameObject("Critters").AddComponent<SongsOfConquest.Client.NPC.NPCLevelNode>();
            node.transform.SetParent(prefab.transform);
            SetField(node, "_levelEntries", new[] { new SongsOfConquest.Client.NPC.NPCLevelNode.LevelEntry { types = new SongsOfConquest.Client.NPC.NPCTypes[0] }, new SongsOfConquest.Client.NPC.NPCLevelNode.LevelEntry { types = new[] { SongsOfConquest.Client.NPC.NPCTypes.Pig } } });
            var level = new EntityLevel { MaxLevel = 2 };
            var view = PlaceOnMap(facade, prefab, 10, 10, level);
            var manager = view.GetComponent<GameObjectContext>().Container.Resolve<SongsOfConquest.Client.NPC.INPCManager>();
            Vector3 Critter()
            {
                var list = manager.GetType().GetField("_nativeNPCs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
                var critter = list.GetType().GetProperty("Item").GetValue(list, new object[] { 0 });
                return (float3)critter.GetType().GetField("currentPosition").GetValue(critter);
            }

            level.SetLevel(2);
            var seen = new System.Collections.Generic.HashSet<Vector3>();
            for (int i = 0; i < 60; i++)
            {
                host.Frames(10);
                seen.Add(Critter());
                Assert.InRange(Vector3.Distance(Critter(), view.transform.position), 0f, 1.5f);
            }
            Assert.True(seen.Count > 5);
        }

        [Fact]
        public void TargetLineStandsReadyAndEmptyInTheAdventure()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            Assert.Equal(0, host.Find("LineTarget/Path").GetComponent<LineRenderer>().positionCount);
        }

        [Fact]
        public void ACommandersFigureStandsAtItsTileAndWalksItsMove()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            var facade = Resolve<InMemoryAdventureFacade>();
            var converter = Resolve<ICartographyConverter>();
            var views = Resolve<SongsOfConquest.Client.Adventure.Commander.ICommanderViewManager>();
            var commander = facade.Commanders.GetForTeam(0)[0];
            var figure = views.GetViewLookup(commander.Id);
            Assert.Equal(commander.Position, figure.TilePosition);
            Assert.Equal((Vector3)converter.PointToWorld(new int2(commander.Position.x, commander.Position.y)), figure.WorldPosition);

            facade.CommandsState.MoveCommander(commander.Id, new[] { new Vector2Int(5, 6), new Vector2Int(5, 7) });
            host.Frames(1);
            Assert.Equal(commander.Id, views.MovingCommanderId);
            host.Frames(60);
            Assert.Equal(-1, views.MovingCommanderId);
            Assert.Equal(new Vector2Int(5, 7), figure.TilePosition);
            Assert.Equal((Vector3)converter.PointToWorld(new int2(5, 7)), figure.WorldTransform.Position);
        }
    }
}
