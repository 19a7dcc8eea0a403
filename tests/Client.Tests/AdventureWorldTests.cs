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

namespace Client.Tests
{
    [Collection("Player")]
    public class AdventureWorldTests
    {
        // The first commander (5 5) is selected by a tile click; a click on another tile draws the path's tiles with an outline (in place of the old one), and the path's line with a marker at its end, and one more where this turn's moves run out.
        [Fact]
        public void TheGridAndPathFollowTheDestinationAndMarkWhereThisTurnsMovesRunOut()
        {
            Host host = new Host("Adventure");
            host.Frames(2);
            int Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;

            host.Execute("tile 5 5");
            host.Execute("tile 5 9");
            string dump = host.Dump();
            Assert.Equal(5, Count(dump, "Grid Sprite [turned 90, 0, 0]\n"));
            int outlines = Count(dump, "Range Outline");
            Assert.True(outlines > 0);
            Assert.Contains("GridInstance\n    Path [line to (5.00, 0.00, 9.00)]\n    Path\n    DestinationPrefab(Clone)\n  ", dump);

            host.Execute("tile 5 30");
            dump = host.Dump();
            Assert.Equal(26, Count(dump, "Grid Sprite [turned 90, 0, 0]\n"));
            Assert.Matches(@"GridInstance\n    Path \[line .*\n    Path \[line to \(5.00, 0.00, 30.00\)\]\n    DestinationPrefab\(Clone\)\n    DestinationPrefab\(Clone\)\n", dump);
            // The old path's outline goes with it: back to the first path, its outline alone stands; selecting the other commander clears it.
            Assert.Equal(outlines, Count(host.DumpAfter("tile 5 9"), "Range Outline"));
            Assert.Equal(0, Count(host.DumpAfter("tile 6 5"), "Range Outline"));
        }

        // The lines of the n-th map object of that name in the dump.
        private static string MapObject(Host host, string name, int n = 1)
        {
            return host.Section("MapObjects").Split("\n  " + name + "\n")[n].Split("\n  _menuNode")[0];
        }

        [Fact]
        public void AClaimedTownWavesItsFlagWhileTheNeutralMillsHangsUntilClaimedAndItsSailsAndSmokeTurn()
        {
            Host host = Starts.Adventure();
            // The towns stand on the ground of the map's theme, without the add-on dock that no one owns.
            string town = MapObject(host, "Town(Clone)");
            Assert.Contains("GroundArleon", town);
            Assert.DoesNotContain("GroundBarya", town);
            Assert.DoesNotContain("Dock", town);
            Assert.Contains("Flag [clip On, frame Flag On 1]", town);
            string mill = MapObject(host, "Mill(Clone)");
            Assert.Contains("Flag [clip Off, frame Flag Off 1] [team colour -1]", mill);
            Assert.Contains("Sails [clip Turn, frame Sails 1]", mill);
            Assert.Contains("Smoke [clip Smoke, frame Smoke 1]", mill);

            host.Execute("frames 12");
            Assert.Contains("Flag [clip On, frame Flag On 2]", MapObject(host, "Town(Clone)"));
            mill = MapObject(host, "Mill(Clone)");
            Assert.Contains("Flag [clip Off, frame Flag Off 1]", mill);
            Assert.DoesNotContain("frame Sails 1", mill);
            Assert.DoesNotContain("frame Smoke 1", mill);

            // Claimed by the local team, the mill's flag waves too, in the team's colour.
            host.Execute("adv-claim-everything");
            Assert.Contains("Flag [clip On, frame Flag On 1] [team colour 0]", MapObject(host, "Mill(Clone)"));
            host.Execute("frames 12");
            Assert.Contains("Flag [clip On, frame Flag On 2]", MapObject(host, "Mill(Clone)"));
        }

        // Each commander's figure flies its banner in its team's colour (the player's at 5 5, the enemy's at 5 15, none for the neutral army at 12 5);
        // the player's town (3 3) shows its fortified banners once the second commander (6 5) has moved its troops into the town's defence;
        // the enemy's town (3 13), occupied by the first commander through its claim menu, flies the player's colour.
        [Fact]
        public void CommandersFlyTheirBannersInTheirTeamsColourAndADefendedTownItsFortifiedBanners()
        {
            Host host = Starts.Adventure();
            string dump = host.Dump();
            Assert.Contains(" [at (5.00, 0.00, 5.00)] [team colour 0]\n  _animatorToSyncWith [clip Idle]\n  _banners0\n", dump);
            Assert.Contains(" [at (5.00, 0.00, 15.00)] [team colour 1]\n", dump);
            Assert.Contains(" [at (12.00, 0.00, 5.00)] [team colour -1]\n", dump);
            Assert.Contains("    Fortified\n    Addon\n", MapObject(host, "Town(Clone)"));
            Assert.Contains("] [team colour 1]\n", MapObject(host, "Town(Clone)", 2));

            PlayerLines.Run(host, "tile 6 5", "tile 3 3", "tile 3 3", "frames 30", "click _defencePanelTroops/_moveToDefenceButton", "frames 5");
            Assert.Contains("    Fortified\n      _staticBanner\n      _banner\n    Addon\n", MapObject(host, "Town(Clone)"));
            PlayerLines.Run(host, "click TownInteractionMenuPrefab(Clone)/_topCanvasGroup/_wielderInteractHeader/_closeButton/_button", "frames 30", "tile 5 5", "tile 3 13", "tile 3 13", "frames 30", "click OccupyToggle", "frames 30");
            Assert.Contains("] [team colour 0]\n", MapObject(host, "Town(Clone)", 2));
        }

        // The mill's water wheel turns over the frames, and the town's ground lies flat under the leaning camera.
        [Fact]
        public void TheMillsWheelTurnsAndTheTownsGroundLiesFlat()
        {
            Host host = Starts.Adventure();
            string Wheel() => MapObject(host, "Mill(Clone)").Split('\n').Single(line => line.Contains("Wheel"));
            Assert.Contains("GroundArleon [turned 90, 0, 0]", MapObject(host, "Town(Clone)"));
            string wheel = Wheel();
            host.Execute("frames 30");
            Assert.NotEqual(wheel, Wheel());
        }

        // The chain lightning's effect (the effect playground's next spell) strikes with a flash of light that fades, its bolt shown for a moment.
        [Fact]
        public void ALightningStrikeFlashesAndFades()
        {
            Host host = new Host("TroopEffectPlayground");
            Assert.Matches(@"ChainLightningEffect\(Clone\)\n  _light \[light [1-7]\.\d\d\]\n  _spriteContainer\n", host.DumpAfter("click _spellRightButton", "click _castButton", "frames 3"));
            Assert.Matches(@"ChainLightningEffect\(Clone\)\n  _light \[light -?0\.00\]\n[A-Z]", host.DumpAfter("frames 20"));
        }

        // The shrine (8 11) glows while the selected commander has not visited it; once the commander has, the glow is gone.
        [Fact]
        public void TheShrinesGlowGoesOnceTheCommanderHasVisitedIt()
        {
            Host host = Starts.Adventure();
            Assert.Contains("  Shrine(Clone)\n    Unvisited\n      Glow\n", host.Dump());
            Assert.Contains("  Shrine(Clone)\n    Unvisited\n    _cameraNode\n", host.DumpAfter("tile 5 5", "tile 8 11", "tile 8 11", "frames 100"));
        }

        // The town's streamer stands still until its waving flag raises a gust, then flutters.
        [Fact]
        public void ATownsStreamerFluttersAtItsFlagsGust()
        {
            Host host = Starts.Adventure();
            Assert.Contains("Streamer [clip Still,", MapObject(host, "Town(Clone)"));
            host.Execute("frames 30");
            Assert.Contains("Streamer [clip Flutter,", MapObject(host, "Town(Clone)"));
        }

        // The critter spot's two pigs are drawn straight to the screen near the spot (10 10), and wander about it over the frames.
        [Fact]
        public void CrittersWanderAboutTheirSpotOverTheFrames()
        {
            Host host = Starts.Adventure();
            string critters = host.Dump().Split("\nDrawn meshes\n")[1];
            var pigs = System.Text.RegularExpressions.Regex.Matches(critters, @"  Pig at \(([\d.]+), [\d.]+, ([\d.]+)\)");
            Assert.Equal(2, pigs.Count);
            Assert.All(pigs, pig => Assert.InRange(float.Parse(pig.Groups[1].Value), 8.5f, 11.5f));

            host.Execute("frames 120");
            Assert.NotEqual(critters, host.Dump().Split("\nDrawn meshes\n")[1]);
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
            Host host = Starts.Adventure();
            string Door() => MapObject(host, "Gate(Clone)").Split('\n').Single(line => line.Contains("_eastDoor")).Trim();
            Assert.Equal("_eastDoor", Door());

            // The first commander (5 5) walks onto the gate (5 7), then on past it.
            PlayerLines.Run(host, "tile 5 5", "tile 5 7", "tile 5 7", "frames 60");
            Assert.Equal("_eastDoor [turned 0, 114, 0]", Door());
            PlayerLines.Run(host, "tile 5 9", "tile 5 9", "frames 100");
            Assert.Equal("_eastDoor", Door());
        }

        // A siege's gate (4 1) opens for the defenders' troop (8 1, the third to act) stepping onto it, and closes once it steps off.
        [Fact]
        public void ASiegesGateOpensForATroopSteppingOntoItAndClosesWhenItStepsOff()
        {
            Host host = ArmyCreatorTests.HotseatBattle("Item 2: Battle/Siege");
            string Door() => host.Dump().Split('\n').Single(line => line.Contains("_eastDoor")).Trim();
            PlayerLines.Run(host, "frames 170", "click BattleEndTurnHUD/_endTurnButton", "frames 30", "click BattleEndTurnHUD/_endTurnButton", "frames 30");
            Assert.Equal("_eastDoor", Door());
            PlayerLines.Run(host, "tile 4 1 right", "frames 60");
            Assert.Equal("_eastDoor [turned 0, 246, 0]", Door());
            PlayerLines.Run(host, "tile 5 1 right", "frames 120");
            Assert.Equal("_eastDoor", Door());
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

        // The console's rain becomes the map's current weather, and its particles emit; thunder's sounds print once the sound logs are on.
        [Fact]
        public void TheConsolesRainAndThunderShowInTheWeather()
        {
            Host host = Starts.Adventure("adv-rain 1", "frames 40");
            Assert.Contains("Current: time 1, wind 0.3, rain 1, thunder 0 (overridden)", host.Execute("adv-log-atmosphere"));
            Assert.Matches(@"RainWeatherEffect\n  _particleSystem \[emitting [1-9]", host.Dump());
            // The first thunder comes at once, the next some seconds later.
            string log = PlayerLines.Run(host, "toggle-wwise-logs", "adv-thunder 1", "frames 60", "toggle-wwise-logs");
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(log, "Sound event posted: Weather_Thunder"));
        }

        // The keep's sprite leans to the camera's pitch; at night the lanterns' light flickers about its intensity.
        [Fact]
        public void TheKeepLeansToTheCameraAndTheLanternsFlickerAtNight()
        {
            Host host = Starts.Adventure();
            Assert.Contains("\nCamera [turned 55, 0, 0]\n", host.Dump());
            Assert.Contains("Keep [turned 55, 0, 0]", MapObject(host, "Town(Clone)"));

            host.Execute("adv-time 0");
            var intensities = new System.Collections.Generic.HashSet<float>();
            for (int i = 0; i < 10; i++)
            {
                host.Execute("frames 3");
                intensities.Add(float.Parse(System.Text.RegularExpressions.Regex.Match(MapObject(host, "Town(Clone)"), @"Lanterns \[light ([\d.]+)\]").Groups[1].Value));
            }
            Assert.True(intensities.Count > 5);
            Assert.All(intensities, x => Assert.InRange(x, 0.8f - 0.3f, 0.8f + 0.3f));
        }

        // Once the town menu's close-up (the first commander walks into its town, 3 3) has ended, the keep leans to the camera's pitch again.
        [Fact]
        public void AfterAMenusCloseUpTheKeepLeansToTheCameraAgain()
        {
            Host host = Starts.Adventure("tile 5 5", "tile 3 3", "tile 3 3", "frames 60", "click TownInteractionMenuPrefab(Clone)/_topCanvasGroup/_wielderInteractHeader/_closeButton/_button", "frames 60");
            Assert.Contains("\nCamera [turned 55, 0, 0]\n", host.Dump());
            Assert.Contains("Keep [turned 55, 0, 0]", MapObject(host, "Town(Clone)"));
        }

        // The army creator's backdrop camera (a tile above the board's middle) drifts toward the pointer, which rests at the screen's bottom left.
        [Fact]
        public void TheArmyCreatorsCameraDriftsTowardThePointer()
        {
            Host host = ArmyCreatorTests.ArmyCreator("_hotseatButton");
            Assert.Contains("\nCamera [at (-0.11, 0.89, 0.00)]\n", host.DumpAfter("frames 60"));
        }

        // The quick battle's hourglass turns over while the battle is fought (the first commander attacks the enemy's at 5 15).
        [Fact]
        public void TheQuickBattlesHourglassTurns()
        {
            Host host = Starts.Adventure("tile 5 5", "tile 5 15", "tile 5 15", "frames 60", "click BattleMenuPrefab(Clone)/PreBattleMenu/_quickButton", "frames 90");
            Assert.Matches(@"_hourglass \[turned 0, 0, \d+\]", host.Dump());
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

        // The adventure started directly plays the map's music for the local team's faction at once.
        [Fact]
        public void TheAdventureStartedDirectlyPlaysItsMusic()
        {
            Assert.Equal("Music: Peaceful (Default), faction: Arleon", Starts.Adventure().Execute("adv-music"));
        }

        // The first commander (5 5) sent to the enemy's commander (5 15) has a line run to its target; a destination with nothing on it has none.
        [Fact]
        public void TheTargetLineRunsToTheMovesTarget()
        {
            Host host = Starts.Adventure("tile 5 5");
            Assert.Contains("\nLineTarget\n  Path [line to (5.00, 0.00, 15.00)]\n", host.DumpAfter("tile 5 15"));
            Assert.Contains("\nLineTarget\n  Path\n", host.DumpAfter("tile 5 9"));
        }

        // The first commander's figure stands at its tile (5 5); sent to the gate's far side (5 7), it walks there.
        [Fact]
        public void ACommandersFigureStandsAtItsTileAndWalksItsMove()
        {
            Host host = Starts.Adventure();
            string Figure() => host.Dump().Split('\n').First(line => line.StartsWith("Commander "));
            Assert.Contains(" [at (5.00, 0.00, 5.00)]", Figure());

            PlayerLines.Run(host, "tile 5 5", "tile 5 7", "tile 5 7", "frames 20");
            Assert.DoesNotContain(" [at (5.00, 0.00, 5.00)]", Figure());
            Assert.DoesNotContain(" [at (5.00, 0.00, 7.00)]", Figure());
            host.Execute("frames 60");
            Assert.Contains(" [at (5.00, 0.00, 7.00)]", Figure());
        }

        // In a battle the pointed tile shows the current troop's path there (from 1 1), its line ending short of the marker.
        [Fact]
        public void TheBattlesPathLineFollowsThePointedTile()
        {
            Host host = new Host("Battle");
            Assert.Contains("  GridInstance\n    Path\n      Path [line to (3.40, 0.00, 1.00)]\n", host.DumpAfter("frames 170", "hover 4 1"));
            Assert.Contains("  GridInstance\n    Path\n      Path [line to (4.40, 0.00, 1.00)]\n", host.DumpAfter("hover 5 1"));
        }

        // Back from a battle (the first commander attacks the enemy's at 5 15 and fights it out by a quick battle), the map's tooltips set up
        // with the adventure's camera: pointing at the second commander (6 5) names it.
        [Fact]
        public void AfterABattleTheMapTooltipsNameWhatThePointerIsOn()
        {
            Host host = Starts.Adventure("tile 5 5", "tile 5 15", "tile 5 15", "frames 60", "click BattleMenuPrefab(Clone)/PreBattleMenu/_quickButton", "frames 3400",
                "click BattleMenuPrefab(Clone)/PostBattleMenu/_confirmButton", "frames 5");

            // The attacker fell; the player's commander that is left is selected, and hovering it names it.
            Assert.Matches("HoverTooltip\\n *HeaderDividerPrefab\\(Clone\\)\\n *_textMesh \"Commanders/Commander01/Name\"", host.DumpAfter("tile 6 5", "hover 6 5", "frames 2"));
        }

        // The first commander walks onto its town's build site (3 5), whose build menu offers the town's next level; picked and built, the
        // town (3 3) trades its keep for towers, while the enemy's town keeps its keep.
        [Fact]
        public void ATownRaisedALevelAtItsBuildSiteSwitchesItsLevelNodes()
        {
            Host host = Starts.Adventure("tile 5 5", "tile 3 5", "tile 3 5", "frames 60");
            const string Keep = @"    Level1\n      Keep.*\n        Forge\n    Level2\n    Broken";
            Assert.Matches(Keep, MapObject(host, "Town(Clone)"));
            Assert.Contains("_name \"<color=#FFFFFF>MapEntities/Town/Name</color>\"", host.Dump().Split("  BuildMenuPrefab(Clone)\n")[1]);

            PlayerLines.Run(host, "click BuildMenuPrefab(Clone)/_container/_buildingButtonPrefab(Clone)/_button", "click BuildMenuPrefab(Clone)/_buildButton", "frames 5");
            Assert.Contains("    Level1\n    Level2\n      Towers\n    Broken", MapObject(host, "Town(Clone)"));
            Assert.Matches(Keep, MapObject(host, "Town(Clone)", 2));
            Assert.DoesNotContain("_buildingButtonPrefab(Clone)", host.Dump());
        }

        // The first commander walks into the enemy town (3 13); its claim menu offers the town's claims, and the town looted is broken:
        // its rubble shows, while the player's town stands whole.
        [Fact]
        public void ATownLootedThroughItsClaimMenuShowsItsRubble()
        {
            Host host = Starts.Adventure("tile 5 5", "tile 3 13", "tile 3 13", "frames 30");
            Assert.Contains("      LootContainer\n      LootToggle [toggle off]", host.Dump());
            Assert.Contains("    Broken\n    Flag", MapObject(host, "Town(Clone)", 2));

            PlayerLines.Run(host, "click LootToggle", "frames 30");
            Assert.Contains("    Broken\n      Rubble\n    Flag", MapObject(host, "Town(Clone)", 2));
            Assert.Contains("    Broken\n    Flag", MapObject(host, "Town(Clone)"));
            Assert.Contains("_text \"Adventure/Notification/Pillaged(", host.Dump());
        }
    }
}
