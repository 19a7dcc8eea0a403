// Stand-in for the game's adventure content: the two factions' towns, the dwelling, the market and the library that the Adventure scene and the game's stand-in maps place, the teams' first commanders, and where a map places them.
using System.Collections.Generic;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Server.Gamestate.Facade;
using UnityEngine;

namespace EnginePlayer
{
    public static class AdventureContent
    {
        // A faction's town (blueprint 1 + the faction's index): claimed by the team it starts with, it rises to level 3 and can be broken;
        // it recruits its faction's first unit upgraded (so it upgrades that unit's stacks) and its other two units, and holds a defending commander and troops.
        public static MapEntityBlueprint Town(int factionIndex)
        {
            var town = new MapEntityBlueprint((ushort)(1 + factionIndex), "MapEntities/Town/Name", MapEntityCategory.Town).WithView(MapEntityPrefabs.Town());
            town.AddComponentBlueprint(new ClaimableComponent());
            town.AddComponentBlueprint(new LevelComponent { LevelUpgrades = { 2, 3 } });
            town.AddComponentBlueprint(new IsBrokenComponent());
            town.AddComponentBlueprint(new CommanderStorageComponent());
            town.AddComponentBlueprint(new TroopStorageComponent());
            town.AddComponentBlueprint(Income(ResourceType.Gold, 500));
            town.AddComponentBlueprint(new TownRecruitmentPoolComponent
            {
                AllEntries = new[] { new TroopReference(factionIndex, 0, TroopUpgradeType.Regular), new TroopReference(factionIndex, 1, TroopUpgradeType.None), new TroopReference(factionIndex, 2, TroopUpgradeType.None) },
            });
            return town;
        }

        public const ushort TowerId = 40;

        // A town's defence tower, a garrison that stands with the town (the Adventure scene's towns have one).
        public static MapEntityBlueprint Tower()
        {
            var tower = new MapEntityBlueprint(TowerId, "MapEntities/Tower/Name", MapEntityCategory.Building);
            tower.AddComponentBlueprint(new GarrisonComponent());
            return tower;
        }

        public const ushort BarracksId = 41;

        // A town's barracks, a child of the town that produces one of the troops the town recruits (each of a town's troops has one).
        public static MapEntityBlueprint Barracks()
        {
            return new MapEntityBlueprint(BarracksId, "MapEntities/Barracks/Name", MapEntityCategory.Building);
        }

        // An income of one resource a day, at every level.
        public static IncomeGeneratorComponent Income(ResourceType type, int amount)
        {
            return new IncomeGeneratorComponent { IncomePerLevel = { new IncomeGeneratorLevelDefinition { Level = 1, Definition = { Resources = new[] { new Resource(type, amount) } } } } };
        }

        public const ushort DwellingId = 5;

        // A dwelling of the first faction's third unit.
        public static MapEntityBlueprint Dwelling()
        {
            var dwelling = new MapEntityBlueprint(DwellingId, "MapEntities/Dwelling/Name", MapEntityCategory.Building);
            dwelling.AddComponentBlueprint(new RecruitmentPoolComponent { AllEntries = new[] { new TroopReference(0, 2, TroopUpgradeType.None) } });
            return dwelling;
        }

        public const ushort MarketId = 6;

        // The artifact that the market sells (its definition is added to the artifact lookup with its price).
        public const int MarketArtifact = 9;

        // An artifact market with one artifact for sale.
        public static MapEntityBlueprint Market()
        {
            var market = new MapEntityBlueprint(MarketId, "MapEntities/ArtifactMarket/Name", MapEntityCategory.Building).WithView(MapEntityPrefabs.Market());
            market.AddComponentBlueprint(new ArtifactMarketComponent { Stock = { (ArtifactTypes)MarketArtifact } });
            return market;
        }

        public const ushort LibraryId = 50;

        // Arleon's library, where a team researches its spells.
        public static MapEntityBlueprint Library()
        {
            var library = new MapEntityBlueprint(LibraryId, "MapEntities/Library/Name", MapEntityCategory.Building).WithView(MapEntityPrefabs.Library());
            library.AddComponentBlueprint(new ActionProviderComponent { ActionProviders = { new BuyResearchActionProvider { Categories = { new ResearchCategory { LocalizationKey = "Research/Category/Magic", Stacks = { new ResearchStack { NameKey = "Research/Stack/Spells", Definitions = { new SongsOfConquest.Common.Research.ResearchDefinition { Requirements = { Cost = new Cost(new[] { new Cost.CostEntry(ResourceType.Gold, 500) }) } } } } } } } } } });
            return library;
        }

        public const ushort ArtifactPickupId = 51;

        // An artifact dropped on the ground, lying there to be picked up.
        public static MapEntityBlueprint ArtifactPickup()
        {
            return new MapEntityBlueprint(ArtifactPickupId, "MapEntities/ArtifactPickup/Name", MapEntityCategory.Unique);
        }

        public static IEnumerable<MapEntityBlueprint> Blueprints()
        {
            return new[] { Town(0), Town(1), Tower(), Barracks(), Dwelling(), Market(), Library(), ArtifactPickup() };
        }

        // The team's n-th commander; the two factions' commanders take turns by team. A game adds the definitions of its teams' commanders when it starts.
        public static string Commander(int teamId, int index)
        {
            return "Commander" + teamId + index;
        }

        public static void AddCommanders(WielderLookup wielders, int teams)
        {
            for (int teamId = 0; teamId < teams; teamId++)
            {
                for (int i = 0; i < 2; i++)
                {
                    if (!wielders.HasByName(Commander(teamId, i)))
                    {
                        wielders.Add(new CommanderDefinition(Commander(teamId, i), teamId % 2, "Commanders/" + Commander(teamId, i) + "/Name") { DescriptionKey = "Commanders/" + Commander(teamId, i) + "/Description" });
                    }
                }
            }
        }

        // Each team's two commanders at (5, 5 + 10 t) and (6, 5 + 10 t), and its faction's town at (3, 3 + 10 t), as the Adventure scene has them.
        public static Vector2Int CommanderPlace(int teamId, int index)
        {
            return new Vector2Int(5 + index, 5 + teamId * 10);
        }

        public static MapEntityFormat TownPlace(int teamId)
        {
            return new MapEntityFormat(3, (byte)(3 + teamId * 10), 1 + teamId % 2) { StartingTeam = new StartingTeamInfo { Team = (StartingTeamType)teamId } };
        }

        // A map's places for its teams, the dwelling at (8, 3) and the market at (9, 8).
        public static void Place(MapFormat map, int teams)
        {
            for (int teamId = 0; teamId < teams; teamId++)
            {
                map.Contents.MapEntities.Add(TownPlace(teamId));
                for (int i = 0; i < 2; i++)
                {
                    // The second place takes the team's starting commander, the one picked in the lobby (a random one of its faction if none is).
                    map.Contents.CommanderSpawnPoints.Add(new CommanderSpawnPoint { Type = CommanderSpawnPointType.MapPlacedCommander, TeamId = teamId, Position = CommanderPlace(teamId, i), CommanderReference = i == 0 ? new CommanderReference(Commander(teamId, i)) : CommanderReference.Random });
                }
            }
            map.Contents.MapEntities.Add(new MapEntityFormat(8, 3, DwellingId));
            map.Contents.MapEntities.Add(new MapEntityFormat(9, 8, MarketId));
        }
    }
}
