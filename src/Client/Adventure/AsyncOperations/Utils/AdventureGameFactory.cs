/*
 * Builds the server-side adventure state for a new game from the lobby, the map format and the map
 * settings. Create configures the server facade, scales the starting resources and then runs eight
 * iterator steps in a fixed order: create teams, create map entities, set up teams, build the
 * round queue, reset caches, run initial exploration, raise the setup event and tell clients to
 * sync. When DisableAsyncLoading is set, every step runs to completion inside one MoveNext and
 * Create returns an already finished Async. Otherwise the steps go to the task processor and yield
 * whenever the shared stopwatch passes the per-frame budget, and the returned Async completes in
 * the processor's final callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Networking.Commands;
using Fennelia.Utilities;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Ai;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Game;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Global;
using SongsOfConquest.Common.Lobby;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Map.Cache;
using SongsOfConquest.LevelEditor;
using SongsOfConquest.Server;
using SongsOfConquest.Server.Gamestate;
using SongsOfConquest.Server.Gamestate.Facade;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.AsyncOperations.Utils
{
    public class AdventureGameFactory : IAdventureGameFactory
    {
        /// <summary>
        /// Budget in milliseconds, compared with Stopwatch.ElapsedMilliseconds; once a step has run
        /// longer than this since the last restart, it yields at its next checkpoint.
        /// </summary>
        const float WorkTimeBudgetPerFrame = 50f;
        
        ILocalizationHandler _localizationHandler;
        IPlatformNameManager _platformNameManager;
        IWielderLookup _wielderLookup;
        IClientSettings _clientSettings;
        IAsyncTaskProcessor _taskProcessor;
        IGameConfig _config;
        IArtifactLookup _artifactLookup;
        IFactionLookup _factionLookup;
        /// <summary>
        /// Static, so it affects every factory. The synchronous branch of Create calls MoveNext
        /// only once per step, which relies on this flag suppressing every yield inside the steps.
        /// </summary>
        public static bool DisableAsyncLoading = false;

        /// <summary>
        /// Shared by all steps of a Create call: started in Create's asynchronous branch, restarted
        /// on each yield and stopped in the completion callback.
        /// </summary>
        readonly Stopwatch _creationStopwatch;

        public AdventureGameFactory(ILocalizationHandler localizationHandler, IPlatformNameManager platformNameManager, IWielderLookup wielderLookup,
            IClientSettings clientSettings, IAsyncTaskProcessor taskProcessor,
            IGameConfig config, IArtifactLookup artifactLookup, IFactionLookup factionLookup)
        {
            _localizationHandler = localizationHandler;
            _platformNameManager = platformNameManager;
            _wielderLookup = wielderLookup;
            _clientSettings = clientSettings;
            _taskProcessor = taskProcessor;
            _config = config;
            _artifactLookup = artifactLookup;
            _factionLookup = factionLookup;
            
            _creationStopwatch = new Stopwatch();
        }

        /// <summary>
        /// Returns true at most once per budget window and restarts the timer at that moment, so
        /// the next frame's work is measured from zero. For example, at 53 ms it returns true and
        /// resets, and a later check at 12 ms returns false. It always returns false in synchronous
        /// mode, so loops finish without yielding.
        /// </summary>
        bool ShouldYield()
        {
            if (!DisableAsyncLoading && _creationStopwatch.ElapsedMilliseconds > WorkTimeBudgetPerFrame)
            {
                _creationStopwatch.Restart();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// onProgress is optional and receives a completion fraction from 0.1 to 1 together with a
        /// status message as each step begins.
        /// </summary>
        public Async Create(IGame game, ITeamResourcesState startingResources, MapSettings mapSettings, Action<float, string> onProgress = null)
        {
            var async = new Async();
            // The game mode and map settings are set before StartGame. InstanceRandomSeed later
            // seeds the artifact shuffle in CreateMapEntities.
            var s = game.server.Context.GetInstance<IServerAdventureFacade>();
            s.SetGameMode(GameMode.Adventure);
            s.MapSettings = mapSettings;
            s.Commands.StartGame();
            s.InstanceRandomSeed = (int) mapSettings.RandomSeed;

            var cacheManager = game.server.Context.GetInstance<ICacheManager>(ContextIdentifier.AdventureScene);

            // Used only in SetupTeams, to auto-equip artifacts for AI-controlled commanders.
            var artifactInventory = new ArtifactInventory(s.Artifacts, _artifactLookup, _clientSettings);

            // Scaling is applied to the result of Copy() rather than to the startingResources
            // argument. Amounts are truncated to int, so 150 at 1.5 becomes 225 and 101 at 0.5
            // becomes 50.
            var resources = startingResources.Copy();
            float multiplier = _config.GetMultiplier("resources.startingResourceMultipliers").GetValue(s.MapSettings.ResourcesMultiplier);
            foreach (var resource in resources.GetAllResources())
            {
                resource.Amount = (int) (resource.Amount * multiplier);
            }

            // Read up front because ResetCache takes only the cache manager and the dimensions.
            Vector2Int mapSize = s.Level.GetMapFormat().Metadata.Size;

            // Each step gets a single MoveNext. That is enough only because ShouldYield and the
            // guarded yields never yield while the flag is set. The order matches the asynchronous
            // array below.
            if (DisableAsyncLoading)
            {
                CreateTeams(s, game, resources, onProgress).MoveNext();
                CreateMapEntities(s, game, onProgress).MoveNext();
                SetupTeams(game, s, artifactInventory, onProgress).MoveNext();
                CreateRoundQueue(s, onProgress).MoveNext();
                ResetCache(cacheManager, mapSize, onProgress).MoveNext();
                InitialTeamExploration(s, onProgress).MoveNext();
                Setup(s, onProgress).MoveNext();
                WaitForSync(game, onProgress).MoveNext();
                
                return Async.MakePrecompleted();
            }
            else
            {
                // Started here so the first step's work counts against the budget.
                _creationStopwatch.Start();
                // Steps are listed in dependency order: team states must exist before claimables
                // resolve their owners and before SetupTeams, and exploration state is created
                // before InitialTeamExploration.
                _taskProcessor.Process(new[]
                {
                    CreateTeams(s, game, resources, onProgress),
                    CreateMapEntities(s, game, onProgress),
                    SetupTeams(game, s, artifactInventory, onProgress),
                    CreateRoundQueue(s, onProgress),
                    ResetCache(cacheManager, mapSize, onProgress),
                    InitialTeamExploration(s, onProgress),
                    Setup(s, onProgress),
                    WaitForSync(game, onProgress)
                }, () =>
                {
                    _creationStopwatch.Stop();
                    async.Complete();
                });
                
                return async;
            }
        }

        /// <summary>
        /// Creates an adventure team state for each server team that is neutral, has a client or
        /// has AI enabled. It names every team and registers partnerships once the loop ends.
        /// </summary>
        IEnumerator CreateTeams(IServerAdventureFacade serverAdventureFacade, IGame game, ITeamResourcesState startingResources,
            Action<float, string> onProgress)
        {
            onProgress?.Invoke(0.1f, "Creating teams...");
            var lobbyState = game.server.Context.GetInstance<ILobbyState>();

            // Every partnership index in the lobby gets an empty list up front, so the lookup at
            // the end of the loop always finds a key for non-neutral teams.
            Dictionary<int, List<int>> partnershipInfo = new Dictionary<int, List<int>>();
            foreach (var lobbyTeamState in lobbyState.Teams)
            {
                if (!partnershipInfo.ContainsKey(lobbyTeamState.PartnershipIndex))
                {
                    partnershipInfo.Add(lobbyTeamState.PartnershipIndex, new List<int>());
                }
            }
            
            
            foreach (var team in game.server.Teams.All)
            {
                // Team IDs of 8 and above count as neutral. They have no lobby entry, so a
                // synthetic one is built with AI off and partnership index -1.
                var isNeutral = team.TeamID >= 8;

                ILobbyTeamState lobbyTeam = null;
                if (isNeutral)
                {
                    lobbyTeam = new LobbyTeamState
                    {
                        AiMode = AiMode.None,
                        StoredName = "neutral",
                        FactionIndex = 0,
                        Id = team.TeamID,
                        IsAlive = true,
                        PartnershipIndex = -1,
                    };

                    // The neutral team's color is fixed here on the game's team list and read back
                    // when the adventure team state is created below.
                    game.server.Teams.SetColor(team.TeamID, 15);
                }
                else
                {
                    // Single throws if a non-neutral team has no lobby entry or has more than one.
                    lobbyTeam = lobbyState.Teams.Single(x => x.Id == team.TeamID);
                }

                // The name is set before the skip check, so even unused slots are named.
                game.server.Teams.SetName(team.TeamID, _platformNameManager.GetName(lobbyTeam));

                // Human slots with no client and no AI get no adventure state, no exploration and
                // no partnership entry, and they skip the yield check.
                if (!isNeutral && !team.HasClient && lobbyTeam.AiMode == AiMode.None)
                {
                    continue;
                }

                // Each team gets its own Copy() result. A null input stays null, and the cheat
                // below is then skipped.
                var startingResourcesCopy = startingResources?.Copy();

                // The cheat raises all six resources to their maximum, and only for non-neutral
                // teams.
                if (_clientSettings.Cheats.MaxedOutResources && !isNeutral && startingResourcesCopy != null)
                {
                    startingResourcesCopy.Gold.Amount = startingResourcesCopy.Gold.GetMaxAmount();
                    startingResourcesCopy.Wood.Amount = startingResourcesCopy.Wood.GetMaxAmount();
                    startingResourcesCopy.Stone.Amount = startingResourcesCopy.Stone.GetMaxAmount();
                    startingResourcesCopy.Glimmerweave.Amount = startingResourcesCopy.Glimmerweave.GetMaxAmount();
                    startingResourcesCopy.AncientAmber.Amount = startingResourcesCopy.AncientAmber.GetMaxAmount();
                    startingResourcesCopy.CelestialOre.Amount = startingResourcesCopy.CelestialOre.GetMaxAmount();
                }

                int commanderCountLimit = serverAdventureFacade.Teams.GetCommanderCountLimit(team.TeamID);

                string name = _localizationHandler.GetText(lobbyTeam.StoredName);

                int factionIndex = lobbyTeam.FactionIndex;
                // A faction index of 99 is replaced by one drawn from the playable factions with
                // the Random extension.
                if (factionIndex == 99)
                {
                    factionIndex = (int) _factionLookup.GetPlayableFactions().Random();
                }

                var newTeam = serverAdventureFacade.Teams.Create(team.TeamID,
                    game.server.Teams.Get(team.TeamID).Color, factionIndex, name, startingResourcesCopy, commanderCountLimit);

                newTeam.AiMode = lobbyTeam.AiMode;
                newTeam.AiDifficulty = lobbyTeam.AiDifficulty;
                newTeam.PlayerSettings = lobbyTeam.PlayerSettings;

                // Teams whose lobby AI mode is AdventureDefaultNeutral get their
                // PlayerSettings.StartingResources added on top. Index 3 goes to AncientAmber and
                // index 4 to Glimmerweave. The synthetic neutral entry has AiMode None, so it
                // never takes this branch here.
                if (newTeam.AiMode == AiMode.AdventureDefaultNeutral)
                {
                    newTeam.Resources.Gold.Amount += newTeam.PlayerSettings.StartingResources[0].Amount;
                    newTeam.Resources.Wood.Amount += newTeam.PlayerSettings.StartingResources[1].Amount;
                    newTeam.Resources.Stone.Amount += newTeam.PlayerSettings.StartingResources[2].Amount;
                    newTeam.Resources.AncientAmber.Amount += newTeam.PlayerSettings.StartingResources[3].Amount;
                    newTeam.Resources.Glimmerweave.Amount += newTeam.PlayerSettings.StartingResources[4].Amount;
                    newTeam.Resources.CelestialOre.Amount += newTeam.PlayerSettings.StartingResources[5].Amount;
                }

                // Neutral teams are left out because partnership index -1 has no key in the
                // dictionary.
                if (!isNeutral)
                {
                    partnershipInfo[lobbyTeam.PartnershipIndex].Add(team.TeamID);
                }

                // Every created team needs exploration state before InitialTeamExploration runs.
                serverAdventureFacade.Level.CreateExplorationForTeam(team.TeamID);

                if (ShouldYield()) { yield return null; }
            }

            // Registered after the loop. A partnership whose teams were all skipped is passed with
            // an empty list.
            serverAdventureFacade.Teams.AddPartnershipStates(partnershipInfo);
        }

        /// <summary>
        /// Runs four passes over the map: instantiate entities, assign claimable owners, place the
        /// initial town buildings, and fill random artifact pickups.
        /// </summary>
        IEnumerator CreateMapEntities(IServerAdventureFacade serverAdventureFacade, IGame game, Action<float, string> onProgress)
        {
            onProgress?.Invoke(0.2f, "Creating map entities...");

            foreach (var entityData in serverAdventureFacade.Level.GetMapFormat().Contents.MapEntities)
            {
                // Float coordinates from the map format are truncated to ints.
                var position = new Vector2Int((int) entityData.X, (int) entityData.Y);
                var newEntity = serverAdventureFacade.MapEntities.CreateState(entityData, -1);
                var ghost = newEntity.GetComponentData<IGhostComponentOverridableData>();
                
                var addState = true;
                
                // An entity with ghost data runs its Create hook first. If it reports
                // DestroyInstantly, no states for this entry are added.
                if (ghost != null)
                {
                    ghost.Create(game.server.Context, position, entityData);
                    addState = !ghost.DestroyInstantly;
                }

                if (addState)
                {
                    // Only the states returned by CreateAllStates are added; newEntity itself is
                    // used only for the ghost check.
                    foreach (var newChild in serverAdventureFacade.MapEntities.CreateAllStates(entityData))
                    {
                        serverAdventureFacade.MapEntities.AddState(newChild);
                    }
                }
                
                if (ShouldYield()) { yield return null; }
            }

            // ToArray fixes the set of claimables before ownership is changed.
            var entities = serverAdventureFacade.MapEntities.All
                .Where(entity => entity.HasComponent<IClaimableComponent>())
                .ToArray();

            var neutralTeamId = serverAdventureFacade.Teams.GetNeutralTeamId;

            foreach (var entity in entities)
            {
                var claimable = entity.GetComponent<IClaimableComponent>();
                var startingTeamId = serverAdventureFacade.Teams.GetTeamStateId(claimable.StartingTeamInfo);

                // A lookup result of -1 falls back to the neutral team id.
                var teamId = startingTeamId != -1 ? startingTeamId : neutralTeamId;
                
                // Claimables claimed from the start get both an original owner and a current
                // claim. The others only record an intended owner and stay unclaimed.
                if (claimable.IsClaimedFromStart)
                {
                    claimable.SetOriginalOwnerTeamId(teamId);
                    claimable.SetClaimedTeam(teamId);
                }
                else
                {
                    claimable.SetIntendedOwnerTeamId(teamId);
                }

                if (ShouldYield()) { yield return null; }
            }
            
            // ToArray runs before the filter, so the snapshot is taken before
            // PlaceInitialBuildings adds states. Buildings added during the loop are therefore not
            // visited.
            foreach (var entity in serverAdventureFacade.MapEntities.All.ToArray()
                         .Where(entity => entity.HasComponent<IHasBuildSitesComponent>()))
            {
                PlaceInitialBuildings(serverAdventureFacade, entity);

                if (ShouldYield()) { yield return null; }
            }
            
            // The generator is seeded from InstanceRandomSeed and feeds both shuffles and the
            // fallback pick, so every random pickup draws from the same sequence.
            var rng = new System.Random(serverAdventureFacade.InstanceRandomSeed);
            var allArtifactsInRandomOrder = _artifactLookup.GetAll().ToList();
            allArtifactsInRandomOrder.Shuffle(rng);

            var entitiesWithRandomPickups = serverAdventureFacade.MapEntities.All
                .Where(me => me.HasComponent<IRandomArtifactPickupComponent>()).ToList();
            entitiesWithRandomPickups.Shuffle(rng);
            foreach (var entity in entitiesWithRandomPickups)
            {
                var pickUpComponent = entity.GetComponent<IRandomArtifactPickupComponent>();
                // The shared list is reordered by each call, so later pickups prefer artifacts
                // that have not been chosen yet.
                var itemToSetFor = GetNextArtifactForRandomPickup(allArtifactsInRandomOrder, rng,
                    pickUpComponent.Tier, pickUpComponent.Category);
                
                pickUpComponent.SetArtifact(itemToSetFor);

                if (ShouldYield()) { yield return null; }
            }
        }

        /// <summary>
        /// Replaces matching empty build sites of a town with its initial buildings, then places
        /// the town's walls or resolves wall overlaps with other walled towns.
        /// </summary>
        void PlaceInitialBuildings(IServerAdventureFacade serverAdventureFacade, IMapEntity town)
        {
            List<BuildSiteReference> initialBuildings = town.GetComponent<IHasBuildSitesComponent>().InitialBuildings;
            // Candidate sites are the town's child entities that carry a build site component.
            List<IMapEntity> buildSites = serverAdventureFacade.MapEntities.GetChildEntities(town.Id).Where(c => c.HasComponent<IIsBuildSiteComponent>()).ToList();

            foreach (var building in initialBuildings)
            {
                // The first remaining site of exactly the same size is taken and removed, even if
                // the checks below then skip building on it. With two size-2 buildings and one
                // size-2 site, the second building finds no site.
                var buildSite = buildSites.FirstOrDefault(bs => bs.GetComponent<IIsBuildSiteComponent>().Size == building.Size);
                if (buildSite != null)
                {
                    buildSites.Remove(buildSite);
                    var component = buildSite.GetComponent<IIsBuildSiteComponent>();
                    // don't build if: buildSite is empty in the editor, or it is disabled in this version of the game, or it is inactive, or it is destroyed/hidden
                    if (!building.IsEmpty && buildSite.IsEnabled && component.IsActive() && !component.IsHidden)
                    {
                        // The building value is cast to ushort to look up its blueprint.
                        var blueprint = serverAdventureFacade.MapEntities.GetBlueprint((ushort) building.Building);
                        // don't build if: building is too tall for the buildSite
                        if (blueprint.GetComponentBlueprint<IsBuildingComponent>().Size <= component.Size)
                        {
                            // MapEntityFormat takes byte coordinates, so the site position is cast
                            // to byte.
                            var newEntity = serverAdventureFacade.MapEntities.CreateState(
                                new MapEntityFormat((byte) buildSite.Position.x, (byte) buildSite.Position.y, blueprint.Id), -1);

                            var locationData = newEntity.GetComponentData<LocationComponentOverridableData>();
                            // The site's blocking points become both the building's blocking
                            // points and its interaction points, and the building is parented to
                            // the town.
                            locationData.LocalBlockingPoints = buildSite.GetComponent<ILocationComponent>().LocalBlockingPoints;
                            newEntity.GetComponentData<InteractableComponentOverridableData>().LocalInteractionPoints = locationData.LocalBlockingPoints;
                            newEntity.GetComponentData<IsChildComponentOverridableData>().ParentEntityId = town.Id;

                            if (newEntity.TryGetComponentData<LevelComponentOverridableData>(out LevelComponentOverridableData levelComponent))
                            {
                                // Only buildings with a level component get a level: 2 if
                                // upgraded, otherwise 1.
                                levelComponent.Level = building.Upgraded ? 2 : 1;
                            }

                            serverAdventureFacade.MapEntities.AddState(newEntity);

                            // The site is disabled only after the building state has been added.
                            serverAdventureFacade.MapEntities.DisableState(buildSite.Id);
                        }
                    }
                }
            }

            // update town/walls
            var wallsComponent = town.GetComponent<IWallsComponent>();
            // Walls are processed only when the town's wall level is above 1.
            if (wallsComponent != null && wallsComponent.Level > 1)
            {
                foreach (var wallEntity in wallsComponent.GetWallEntities())
                {
                    if (CheckIfFreeWallEntityLocation(serverAdventureFacade, wallEntity.Position, wallEntity.OwningTeamId, out var areAllies))
                    {
                        // Walkable terrain is checked only for wall entities that require it,
                        // using the same validator as the create-entity command.
                        if (!wallEntity.RequireWalkableTerrain || CreateAdventureMapEntityCommand.RequestValidator.IsWalkableTerrain(wallEntity.OwningTeamId, serverAdventureFacade, wallEntity.Position))
                        {
                            var newEntity = serverAdventureFacade.MapEntities.CreateState(
                                new MapEntityFormat((byte) wallEntity.Position.x, (byte) wallEntity.Position.y, wallEntity.BlueprintId), -1);

                            if (wallEntity.ParentEntityId != -1)
                            {
                                newEntity.GetComponentData<IsChildComponentOverridableData>().ParentEntityId = wallEntity.ParentEntityId;
                            }

                            if (wallEntity.StartingLevel != -1)
                            {
                                newEntity.GetComponentData<LevelComponentOverridableData>().Level = wallEntity.StartingLevel;
                            }

                            var claimableComponent = newEntity.GetComponentData<ClaimableComponentOverridableData>();
                            if (claimableComponent != null)
                            {
                                var team = wallEntity.OwningTeamId;
                                claimableComponent.ClaimedTeamId = team;
                                // A wall without an owner (-1) gets the first neutral team as
                                // original owner, or -1 when no neutral team exists.
                                claimableComponent.OriginalOwnerTeamId = team == -1
                                    ? serverAdventureFacade.Teams.All.FirstOrDefault(x => x.GetIsNeutral())?.Id ??
                                      -1
                                    : team;
                            }

                            serverAdventureFacade.MapEntities.AddState(newEntity);
                        }
                    }
                    else
                    {
                        // Overlapping walls from allied teams leave the point untouched. Otherwise
                        // roads are cleared in the 3x3 square around the point, from x-1 to x+1
                        // and y-1 to y+1, the point's decoration is set and the level change is
                        // applied.
                        if (!areAllies)
                        {
                            for (int x = wallEntity.Position.x - 1; x < wallEntity.Position.x + 2; x++)
                            {
                                for (int y = wallEntity.Position.y - 1; y < wallEntity.Position.y + 2; y++)
                                {
                                    serverAdventureFacade.Level.SetRoad(new Vector2Int(x, y), 0);
                                }
                            }

                            serverAdventureFacade.Level.SetDecoration(wallEntity.Position, 6);
                            serverAdventureFacade.Level.Apply();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gathers every wall entity at the point from all walled entities above level 1, paired
        /// with that entity's starting team. The town being processed is included, so one hit means
        /// the point holds only its own wall and counts as free. Two towns walling the same tile
        /// give two hits: the point is not free, and areAllies is true only if every owner is in
        /// partnership with owningTeamId. All over an empty result gives true.
        /// </summary>
        static bool CheckIfFreeWallEntityLocation(IServerAdventureFacade serverAdventureFacade, Vector2Int point, int owningTeamId, out bool areAllies)
        {
            var result = serverAdventureFacade
                        .MapEntities
                        .GetAllEntitiesWithComponent<IWallsComponent>()
                        .Select((entity => (entity.GetComponent<IWallsComponent>(), entity.GetComponent<IClaimableComponent>())))
                        .Where(tuple => tuple.Item1.Level > 1)
                        .SelectMany((tuple) =>
                {
                    var wallsComponentsOnPoint = tuple.Item1.GetWallEntities().Where(x => x.Position == point);
                    var otherTeam = tuple.Item2.StartingTeamInfo.Team.GetTeamId();

                    return wallsComponentsOnPoint.Select(wallEntity => (wallEntity, otherTeam));
                })
                .ToArray();

            var allAlliedWallsOnPoint = result.All((tuple) => serverAdventureFacade.Teams.IsInPartnership(owningTeamId, tuple.otherTeam));

            areAllies = allAlliedWallsOnPoint;
            return result.Length <= 1;
        }

        /// <summary>
        /// Scans the shuffled list in order and takes the first available artifact whose power lies
        /// in the tier range, whose category is valid and that matches the requested category (None
        /// matches any). The pick is moved to the end of the list, so [A,B,C] with B chosen becomes
        /// [A,C,B]. If nothing matches, the lookup's fallback chooses one using the same generator.
        /// </summary>
        ArtifactTypes GetNextArtifactForRandomPickup(List<IArtifactDataDefinition> allArtifactsInRandomOrder,
            System.Random rng, ArtifactTier tier, ArtifactCategory category)
        {
            var artifactPowerForEachTier = _artifactLookup.GetTierRange(tier);

            for (int i = 0; i < allArtifactsInRandomOrder.Count; ++i)
            {
                var artifactData = allArtifactsInRandomOrder[i];

                if (artifactPowerForEachTier.IsWithinRange(artifactData.Power) &&
                    artifactData.Category != ArtifactCategory.Invalid)
                {
                    if (category == ArtifactCategory.None || artifactData.Category == category)
                    {
                        if (_artifactLookup.IsAvailable(artifactData))
                        {
                            allArtifactsInRandomOrder.RemoveAt(i);
                            allArtifactsInRandomOrder.Add(artifactData);
                            return (ArtifactTypes) artifactData.Id;
                        }
                    }
                }
            }
            
            return _artifactLookup.GetRandomFallback(allArtifactsInRandomOrder, category, artifactPowerForEachTier, rng);
        }
        
        /// <summary>
        /// Clears and resizes the map caches, then yields once in asynchronous mode so a frame
        /// passes after the reset.
        /// </summary>
        IEnumerator ResetCache(ICacheManager cacheManager, Vector2Int mapSize, Action<float, string> onProgress)
        {
            onProgress?.Invoke(0.5f, "Resetting cache...");
            
            cacheManager.ResetCaches(mapSize.x, mapSize.y);
            if (!DisableAsyncLoading) { yield return null; }
        }
        
        /// <summary>
        /// Non-neutral teams receive their starting commanders. Neutral teams are forced to the
        /// default neutral AI at Passive difficulty, whatever the lobby said.
        /// </summary>
        IEnumerator SetupTeams(IGame game, IServerAdventureFacade serverAdventureFacade, IArtifactInventory artifactInventory, Action<float, string> onProgress)
        {
            onProgress?.Invoke(0.6f, $"About to setup {serverAdventureFacade.Teams.All.Length} teams...");
            
            foreach (var state in serverAdventureFacade.Teams.All)
            {
                onProgress?.Invoke(0.7f, $"Setting up team ({state.Id})...");
                if (state.GetIsNeutral() == false)
                {
                    SetupNonNeutralTeam(game, serverAdventureFacade, state, artifactInventory);
                }
                else
                {
                    state.AiMode = AiMode.AdventureDefaultNeutral;
                    state.AiDifficulty = AiDifficulty.Passive;
                }

                if (ShouldYield()) { yield return null; }
            }
        }

        IEnumerator CreateRoundQueue(IServerAdventureFacade serverAdventureFacade, Action<float, string> onProgress)
        {
            onProgress?.Invoke(0.7f, "Creating queue...");
            // SimultaneousTurns chooses the turn style. The round data is built after every team
            // state exists and replaces any existing round data.
            var round = serverAdventureFacade.CreateRoundData(serverAdventureFacade.MapSettings.SimultaneousTurns ? TurnStyle.Simultaneous : TurnStyle.Sequential);
            serverAdventureFacade.Teams.ReplaceRoundData(round);
            if (!DisableAsyncLoading) { yield return null; }
        }
        
        IEnumerator InitialTeamExploration(IServerAdventureFacade serverAdventureFacade, Action<float, string> onProgress)
        {
            onProgress?.Invoke(0.8f, "Performing initial exploration...");
            // Depends on the exploration state created per team in CreateTeams and on the entities
            // placed earlier.
            serverAdventureFacade.Level.InitialTeamExploration();
            if (!DisableAsyncLoading) { yield return null; }
        }

        IEnumerator Setup(IServerAdventureFacade serverAdventureFacade, Action<float, string> onProgress)
        {
            onProgress?.Invoke(0.9f, "Sending out setup message...");
            // The null-conditional call means nothing happens when no handler is subscribed.
            serverAdventureFacade.OnSetup?.Invoke(SetupReason.Initialize);
            if (!DisableAsyncLoading) { yield return null; }
        }
        
        IEnumerator WaitForSync(IGame game, Action<float, string> onProgress)
        {
            onProgress?.Invoke(1f, "Telling clients to start syncing...");
            // The sync signal is sent to clients, excluding the sender, only after all server
            // state has been built.
            game.server.Commands.ProcessServerResponse(new ServerReadyForSyncCommand.Response(), ResponseProcessType.ExcludeSender);
            
            if (!DisableAsyncLoading) { yield return null; }
        }

        /// <summary>
        /// A reference counts as random when its name is null or empty, or when it equals
        /// CommanderReference.Random.
        /// </summary>
        bool GetIsReferenceRandom(CommanderReference reference)
        {
            return string.IsNullOrEmpty(reference.Name) || reference == CommanderReference.Random;
        }

        /// <summary>
        /// Spawns a commander at each map-placed spawn point owned by the team, adds its artifacts
        /// and troops, auto-equips artifacts for AI teams and then sets the commander purchase
        /// round.
        /// </summary>
        void SetupNonNeutralTeam(IGame game, IServerAdventureFacade serverAdventureFacade, ITeamState teamState, IArtifactInventory artifactInventory)
        {
        	List<CommanderSpawnPoint> commanderSpawnPoints = serverAdventureFacade.Level.GetSpawnPoints(CommanderSpawnPointType.MapPlacedCommander).Where(x => x.TeamId == teamState.Id).ToList();

        	ILobbyState lobbyState = game.server.Context.GetInstance<ILobbyState>();
        	ILobbyTeamState lobbyTeam = lobbyState.Teams.Single(x => x.Id == teamState.Id);

            // The lobby's chosen starting commander can fill at most one random spawn point, and
            // only when it is not itself Random.
            bool canSpawnStartingWielder = lobbyTeam.StartingCommander != CommanderReference.Random;

            // Seeded from the current millisecond, not from InstanceRandomSeed, so random wielder
            // picks can differ between runs. The largest product, 999 × 123456 = 123,332,544, fits
            // in an int.
            uint randomSeed = (uint) (DateTime.Now.Millisecond * 123456);

            foreach (CommanderSpawnPoint commanderSpawnPoint in commanderSpawnPoints)
            {
                    bool isRandomReference = GetIsReferenceRandom(commanderSpawnPoint.CommanderReference);
                    // Fixed references are used as they are. Random spawn points use the lobby's
                    // starting commander first and then random wielders of the team's faction. The
                    // out argument overwrites isRandomReference.
                    CommanderReference reference = isRandomReference
                                                       ? GetReference(out isRandomReference)
                                                       : commanderSpawnPoint.CommanderReference;
                    
                    IAiAdventureDifficultySettings settings = game.server.Context.GetInstance<IAiAdventureDifficultySettings>();
                    
                    CommanderPayload payload = serverAdventureFacade.Commanders.CreateStartingCommanderInFull(reference, commanderSpawnPoint, settings, isRandomReference);

                    serverAdventureFacade.Commanders.Add(payload.commander);
                    payload.artifacts?.ForEach(artifact => serverAdventureFacade.Artifacts.Add(artifact));
                    payload.troops?.ForEach(troop => serverAdventureFacade.Troops.Add(troop));

                    // AI teams run each unequipped artifact through the inventory pickup logic,
                    // and every resulting slot and position change is written to the stored
                    // artifact.
                    if (teamState.AiMode != AiMode.None && payload.artifacts != null)
                    {
                        foreach (var artifact in payload.artifacts.Where(artifact => !artifact.IsEquipped))
                        {
                            var result = artifactInventory.TryPickup(payload.commander.Id, artifact.Id, true);
                            foreach (var change in result.changes)
                            {
                                var copyOfArtifact = serverAdventureFacade.Artifacts.Get(change.artifactId);
                                copyOfArtifact.EquippedInSlot = change.slot;
                                copyOfArtifact.PositionIndex = change.positionIndex;
                            }
                        }
                    }
                    
                    // A local function that captures canSpawnStartingWielder and randomSeed, so
                    // changes made to them carry over across loop iterations.
                    CommanderReference GetReference(out bool isRandom)
                    {
                        if (canSpawnStartingWielder)
                        {
                            canSpawnStartingWielder = false;
                            isRandom = GetIsReferenceRandom(lobbyTeam.StartingCommander);
                            return lobbyTeam.StartingCommander;
                        }
                        else
                        {
                            // Each random pick advances the seed by 12345, so successive spawn
                            // points use different seeds, for example 864192 and then 876537.
                            ICommanderDefinition random = _wielderLookup.GetByFaction(teamState.FactionIndex).Random(randomSeed);
                            randomSeed += 12345;
                            isRandom = true;
                            return new CommanderReference(random);
                        }
                    }
            }

            // Computed after commanders are added: 0 when the team owns neither a commander nor a
            // town, otherwise -1.
            teamState.RoundWhenLostAbilityToPurchaseCommander =
                       serverAdventureFacade.MapEntities
                           .GetAllOwnedEntitiesWithinCategory(teamState.Id, MapEntityCategory.Commander).Any() == false &&
                       serverAdventureFacade.MapEntities
                           .GetAllOwnedEntitiesWithinCategory(teamState.Id, MapEntityCategory.Town).Any() == false
                           ? 0
                           : -1;
        }
    }
}
