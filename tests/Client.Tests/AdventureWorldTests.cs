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

        // The first commander (5 5) is selected by a tile click; a click on another tile draws the path's tiles with an outline, and the path's line with a marker at its end, and one more where this turn's moves run out.
        [Fact]
        public void TheGridAndPathFollowTheDestinationAndMarkWhereThisTurnsMovesRunOut()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            int Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;

            host.Execute("tile 5 5");
            host.Execute("tile 5 9");
            string dump = host.Dump();
            Assert.Equal(5, Count(dump, "Grid Sprite\n"));
            Assert.Contains("Range Outline", dump);
            Assert.Contains("GridInstance\n    Path\n    Path\n    DestinationPrefab(Clone)\n  ", dump);

            host.Execute("tile 5 30");
            dump = host.Dump();
            Assert.Equal(26, Count(dump, "Grid Sprite\n"));
            Assert.Contains("GridInstance\n    Path\n    Path\n    DestinationPrefab(Clone)\n    DestinationPrefab(Clone)\n", dump);
        }

        [Fact]
        public void AClaimedTownWavesItsFlagWhileTheNeutralMillsHangsUntilClaimedAndItsSailsAndSmokeTurn()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            Sprite Flag(string owner) => host.Find(owner + "(Clone)/Flag").GetComponent<SpriteRenderer>().sprite;
            Sprite Sails() => host.Find("Mill(Clone)/Sails").GetComponent<SpriteMesh>().Sprite;
            Sprite Smoke() => host.Find("Mill(Clone)/Smoke").GetComponent<Image>().sprite;
            Sprite townFlag = Flag("Town"), millFlag = Flag("Mill"), sails = Sails(), smoke = Smoke();
            // The towns stand on the ground of the map's theme, without the add-on dock that no one owns.
            string town = host.Dump().Split("Town(Clone)")[1];
            Assert.Contains("GroundArleon", town);
            Assert.DoesNotContain("GroundBarya", town);
            Assert.DoesNotContain("Dock", town);

            host.Frames(12);
            Assert.NotSame(townFlag, Flag("Town"));
            Assert.Same(millFlag, Flag("Mill"));
            Assert.NotSame(sails, Sails());
            Assert.NotSame(smoke, Smoke());

            // Claimed by the local team, the mill's flag waves too.
            host.Execute("adv-claim-everything");
            millFlag = Flag("Mill");
            host.Frames(12);
            Assert.NotSame(millFlag, Flag("Mill"));
        }

        // Losing destroys the local team's town, and its map object goes with it.
        [Fact]
        public void ADestroyedTownLeavesTheMap()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            string Objects() => host.Dump().Split("\nMapObjects\n")[1].Split("\nCommander ")[0];
            Assert.Equal(2, Objects().Split("  Town(Clone)\n").Length - 1);

            host.Execute("adv-lose");
            host.Frames(5);
            Assert.Equal(1, Objects().Split("  Town(Clone)\n").Length - 1);
            Assert.Contains("  Mill(Clone)\n", Objects());
        }

        [Fact]
        public void TheGateOpensForTheCommanderSteppingOntoItAndClosesWhenItStepsOff()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            float Door() => host.Find("Gate(Clone)/_eastDoor").transform.localEulerAngles.y;
            Assert.Equal(0f, Door());

            // The first commander (5 5) walks onto the gate (5 7), then on past it.
            foreach (string line in new[] { "tile 5 5", "tile 5 7", "tile 5 7", "frames 60" })
            {
                host.Execute(line);
            }
            Assert.InRange(Door(), 113f, 115f);
            foreach (string line in new[] { "tile 5 9", "tile 5 9", "frames 100" })
            {
                host.Execute(line);
            }
            Assert.InRange(Mathf.DeltaAngle(Door(), 0f), -1f, 1f);
        }

        // Each round turns the day to dusk and then to night, when the towns light their lanterns; the console overrides the time of day until reset.
        [Fact]
        public void RoundsTurnTheDayToNightWhenTheTownsLightTheirLanternsAndTheConsoleOverridesTheTimeOfDay()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            Assert.Contains("Current: time 1, wind 0.3, rain 0, thunder 0 (not overriden)", host.Execute("adv-log-atmosphere"));
            Assert.Contains("Pennants", host.Dump());
            Assert.DoesNotContain("Lanterns", host.Dump());

            // The computer team ends its turn after the local one, and a new round begins.
            host.Execute("click EndTurnHUDInstaller/EndTurnButton");
            host.Frames(60);
            Assert.Contains("Current: time 0.5,", host.Execute("adv-log-atmosphere"));
            Assert.DoesNotContain("Pennants", host.Dump());
            Assert.DoesNotContain("Lanterns", host.Dump());
            host.Execute("click EndTurnHUDInstaller/EndTurnButton");
            host.Frames(60);
            Assert.Contains("Current: time 0,", host.Execute("adv-log-atmosphere"));
            Assert.Contains("Lanterns", host.Dump());

            host.Execute("adv-time 1");
            Assert.Contains("(overridden)", host.Execute("adv-log-atmosphere"));
            Assert.Contains("Pennants", host.Dump());
            Assert.DoesNotContain("Lanterns", host.Dump());

            host.Execute("adv-reset-atmosphere");
            Assert.Contains("Lanterns", host.Dump());
            Assert.DoesNotContain("Pennants", host.Dump());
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
