// Stand-in for the game's adventure scene setup: binds the game, the adventure facade over an in-memory state (the saved one that a loaded game's lobby starts, else two teams with commanders, towns, resources, troops, artifacts and an objective each, and the map's triggers) and the selection and HUD signals (with the action layer's commander notifications), and the game's random events; a campaign mission's win is kept as the campaign's progress.
using System.Linq;
using Fennelia.Cartography;
using Fennelia.Networking;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Adventure;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Chat;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Map;
using UnityEngine;
using EnginePlayer;
using Zenject;

namespace SongsOfConquest.Client.Gamestate
{
    public class AdventureSceneStandInInstaller : Installer<AdventureSceneStandInInstaller>
    {
        public const int MapSize = 32;

        public override void InstallBindings()
        {
            // Loaded through the scene loader, the game and where it runs are bound already; loaded directly, the online game this client is in goes on
            // (as a multiplayer game, hosted here or joined), else a local game is made.
            if (!Container.HasBinding<IGame>())
            {
                IGame game = Container.Resolve<ILavaNetManager>().currentGame;
                if (game?.isOnline == true)
                {
                    Container.Bind<GameMode>().FromInstance(GameMode.MultiPlayer).AsSingle();
                    Container.Bind<NetworkLocation>().FromInstance(NetworkLocation.Online).AsSingle();
                }
                else
                {
                    Container.Resolve<ILavaNetManager>().CreateLocalGame().Wait(response => game = response.value);
                }
                Container.Bind<IGame>().FromInstance(game).AsSingle();
            }
            var chat = Container.Resolve<IGame>().client.Context.GetInstance<IClientChatSystem>();
            Container.Bind<IClientChatSystem>().FromInstance(chat).AsSingle();
            if (!Container.HasBinding<NetworkLocation>())
            {
                Container.Bind<NetworkLocation>().FromInstance(NetworkLocation.Local).AsSingle();
            }
            if (!Container.HasBinding<GameMode>())
            {
                Container.Bind<GameMode>().FromInstance(GameMode.Standalone).AsSingle();
            }
            // The game's server holds the adventure state (built there by the game factory); a state with no teams yet gets the two teams below.
            var facade = Container.Resolve<IGame>().server?.Context.GetInstance<InMemoryAdventureFacade>() ?? new InMemoryAdventureFacade(null, Container.Resolve<IFactionLookup>(), Container.Resolve<IWielderLookup>(),
                new ArtifactFacade(Container.Resolve<IArtifactLookup>()));
            // A level started with its start info (a campaign's mission) plays by it.
            if (Container.HasBinding<LevelStartInfo>())
            {
                facade.LevelState.StartInfo = Container.Resolve<LevelStartInfo>();
            }
            // A loaded game's lobby started the adventure with the saved state.
            if (Container.HasBinding<SongsOfConquest.Common.Gamestate.Global.IAdventureState>())
            {
                facade.Deserialize(new SerializedAdventureState((SongsOfConquest.Common.Gamestate.Global.AdventureState)Container.Resolve<SongsOfConquest.Common.Gamestate.Global.IAdventureState>(), null));
            }
            if (facade.State.Teams.Count == 0)
            {
                SetUp(facade);
                // Another player in the game takes the second team: the two play together against the computer, with the lobby's match rules.
                if (RemotePlayer.SeatInAdventure(Container.Resolve<IGame>()) != null)
                {
                    facade.LevelState.StartInfo.Mode = AdventureGameMode.PvE_Turnbased_Human;
                    facade.MapSettings.CopyFrom(Container.Resolve<IGame>().server.Context.GetInstance<SongsOfConquest.Common.Lobby.LobbyFacade>().State.MapSettings);
                }
            }
            else
            {
                HoldTeams(facade, Container.Resolve<IGame>());
            }
            // Each team's objective, named by the team and kept where the client reads its objective providers.
            DiContainer client = Container.Resolve<IGame>().client.Context.Container;
            if (!client.HasBinding<SongsOfConquest.Common.Objectives.IObjectiveProvider>())
            {
                var objectives = new SongsOfConquest.Common.Objectives.ObjectiveProvider();
                foreach (var team in facade.State.Teams.Where(t => !t.IsNeutral))
                {
                    objectives.Add(team.Id, new SongsOfConquest.Common.Objectives.Objective { identifier = "Win" + team.Id, name = "Objectives/" + team.Name + "/Win", maxValue = 1 });
                }
                client.Bind<SongsOfConquest.Common.Objectives.IObjectiveProvider>().FromInstance(objectives);
            }
            if (facade.LevelState.StartInfo.Mode == AdventureGameMode.Campaign)
            {
                KeepCampaignProgress(facade, Container.Resolve<ICampaignStateHandler>(), Container.Resolve<SongsOfConquest.Common.Campaign.ICampaignManifest>(), Container.Resolve<IPlayerStatsReader>());
            }
            if (Container.Resolve<IGame>().isOnline)
            {
                Container.BindInterfacesTo<OnlineAdventureStart>().AsSingle();
            }
            Container.BindInterfacesTo<BattleAftermath>().AsSingle();
            Container.BindInterfacesTo<TurnClock>().AsSingle();
            SetUpUnits((FactionLookup)Container.Resolve<IFactionLookup>());
            var artifacts = (ArtifactLookup)Container.Resolve<IArtifactLookup>();
            if (artifacts.GetDefinition((ArtifactTypes)AdventureContent.MarketArtifact) == null)
            {
                artifacts.Add(new ArtifactDataDefinition(AdventureContent.MarketArtifact, "Artifacts/Ring", ArtifactSlot.Helm) { MarketCost = new Cost(new[] { new Cost.CostEntry(ResourceType.Gold, 30) }) });
            }
            // The first commanders' sword (the second's crown is the codex's), which a market buys for gold.
            if (artifacts.GetDefinition((ArtifactTypes)0) == null)
            {
                artifacts.Add(new ArtifactDataDefinition(0, "Artifacts/Sword", ArtifactSlot.MainHand) { MarketSellValue = new Cost(new[] { new Cost.CostEntry(ResourceType.Gold, 20) }) });
            }
            facade.SkillLookup = Container.Resolve<SongsOfConquest.Common.Skills.ISkillLookup>();
            // The skills a commander picks from when it gains a level.
            var skills = (SongsOfConquest.Common.Skills.SkillLookup)facade.SkillLookup;
            foreach (var skill in new[] { SongsOfConquest.Common.SkillTypes.Newcomer, SongsOfConquest.Common.SkillTypes.TroopSize })
            {
                if (!skills.AllSkills.Any(x => x.Id == (int)skill))
                {
                    skills.Add(new SongsOfConquest.Common.Skills.SkillDefinition(skill, SongsOfConquest.Common.Skills.SkillVariant.Normal));
                }
            }
            Container.BindInterfacesAndSelfTo<InMemoryAdventureFacade>().FromInstance(facade).AsSingle();
            var randomEvents = RandomEvents();
            Container.BindInterfacesTo<SongsOfConquest.Common.Adventure.RandomEventsManager>().FromInstance(randomEvents).AsSingle();
            // The local game's server and client sides work on the scene's adventure state and the game's random events.
            var localGame = Container.Resolve<IGame>();
            foreach (var context in new[] { localGame.server?.Context, localGame.client.Context })
            {
                if (context != null && !context.Container.HasBinding<InMemoryAdventureFacade>())
                {
                    context.Container.BindInterfacesAndSelfTo<InMemoryAdventureFacade>().FromInstance(facade).AsSingle();
                }
                if (context != null && !context.Container.HasBinding<SongsOfConquest.Common.Adventure.IRandomEventsManager>())
                {
                    context.Container.BindInterfacesTo<SongsOfConquest.Common.Adventure.RandomEventsManager>().FromInstance(randomEvents).AsSingle();
                }
            }
            localGame.client.Players.OnPlayerDisconnected += player => facade.CommandsState.ClientDisconnected(player.ClientID);
            // The computer teams' AI, kept on the game's server and run each frame of the scene.
            var ai = new SongsOfConquest.Common.Ai.Adventure.TurnEndingAdventureAi(facade);
            if (localGame.server != null && !localGame.server.Context.Container.HasBinding<SongsOfConquest.Common.Ai.Adventure.IAdventureAi>())
            {
                localGame.server.Context.Container.Bind<SongsOfConquest.Common.Ai.Adventure.IAdventureAi>().FromInstance(ai);
            }
            Container.BindInterfacesTo<SongsOfConquest.Common.Ai.Adventure.TurnEndingAdventureAi>().FromInstance(ai).AsSingle();
            if (!Container.HasBinding<Fennelia.Networking.Commands.IClientCommandProcessor>())
            {
                LavaNetManager.BindClientServices(Container, localGame);
            }
            Container.Bind<ICartographyManifest>().To<CartographyManifest>().AsSingle();
            Container.BindInterfacesTo<Fennelia.AtmosphereNS.MapAtmosphere>().AsSingle();
            Container.Bind<ICartographyConverter>().FromInstance(new CartographyConverter(MapSize, MapSize)).AsSingle();
            // The fog shows what the local team has explored.
            Container.Bind(typeof(IFogRenderer), typeof(FogRenderer)).FromInstance(new FogRenderer { IsExplored = (x, y) => facade.LevelState.IsExplored(facade.Teams.LocalTeamInControlId, new Vector2Int(x, y)) }).AsSingle();
            Container.BindInterfacesTo<CartographyFacade>().AsSingle();
            // The map's walkable grid, as the pathfinder caches it when the map loads.
            var caches = new Fennelia.Pathfinding.PathfinderCacheProvider();
            caches.SetCache(Fennelia.Pathfinding.PathfinderMapType.Grid, Fennelia.Pathfinding.PathfinderCacheType.Default, new Fennelia.Pathfinding.PathfinderCache(new Unity.Mathematics.int2(MapSize, MapSize)));
            Container.BindInterfacesAndSelfTo<Fennelia.Pathfinding.PathfinderCacheProvider>().FromInstance(caches).AsSingle();
            // The first team's faction researches at its library.
            var towns = new ConvertTownTable();
            towns.LargeResearchBuildings[(int)FactionTypes.Arleon] = new System.Collections.Generic.List<MapEntityType> { (MapEntityType)AdventureContent.LibraryId };
            Container.BindInterfacesTo<ConvertTownTable>().FromInstance(towns).AsSingle();
            // The selection is the game client's: the scene and the client context (which the cheats read) share it.
            if (!client.HasBinding<ISelectionHandler>())
            {
                var selection = new SelectionHandler();
                client.Bind<ISelectionHandler>().FromInstance(selection);
                // A turn handed to another local team (hotseat) leaves the previous team's commander unselected, before the HUD hears of the turn.
                facade.Commands.OnNewTurn += _ =>
                {
                    if (facade.Teams.LocalTeamInControl != null && selection.SelectedCommander != null && selection.SelectedCommander.TeamId != facade.Teams.LocalTeamInControlId)
                    {
                        selection.Select((ICommanderState)null, SelectionSource.Unknown);
                    }
                };
            }
            Container.Bind<ISelectionHandler>().FromInstance(client.Resolve<ISelectionHandler>()).AsSingle();
            // The action layer that hands a local commander's arrival at a map entity to the menus.
            Container.BindInterfacesTo<AdventureInteractionHandler>().AsSingle();
            Container.BindInterfacesTo<HUDActionSignals>().AsSingle();
            // The adventure's spell, a town portal for an order essence: the caster steps beside its team's town.
            var spells = (SongsOfConquest.Common.Spells.SpellManifest)Container.Resolve<SongsOfConquest.Common.Spells.ISpellsLookup>();
            if (spells.GetSpellDefinition(3) == null)
            {
                var portal = new SongsOfConquest.Common.Spells.SpellDefinition(3, "Spells/TownPortal") { Tiers = { new SongsOfConquest.Common.Spells.SpellTier { Target = SongsOfConquest.Common.Spells.SpellTargetType.Settlement, EffectType = SongsOfConquest.Common.Spells.SpellEffectType.Teleport } } };
                portal.Cost.Add(new SongsOfConquest.Common.Spells.EssenceCost(EssenceType.Order, 1));
                spells.Add(portal);
            }
            Container.BindInterfacesTo<CommanderNotificationSignals>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Common.Battle.ThreatLevelUtility>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Common.Army.ArmyFactory>().AsSingle();
            // The scene's player context menu and report popup, bound where they stand.
            Container.Bind<SongsOfConquest.Client.Menu.PlatformUserMenu>().FromComponentInHierarchy().AsSingle();
            Container.Bind<SongsOfConquest.Client.Menu.Popup.ReportPlayerPopup>().FromComponentInHierarchy().AsSingle();
            // The artifact moves of the adventure menus' inventories.
            var inventory = new ArtifactInventory(facade.Artifacts, Container.Resolve<IArtifactLookup>(), null);
            Container.Bind<IArtifactInventory>().FromInstance(inventory).AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Utilities.CameraLookup>().AsSingle();
            // The clients that hold the teams share this process's adventure state: each is in sync with it from the start.
            var syncStates = new Facade.ClientSyncStateLookup();
            foreach (TeamState team in facade.State.Teams.Where(x => x.ClientId >= 0))
            {
                syncStates.SetState(team.ClientId, ClientSyncStateType.InSync);
            }
            Container.BindInterfacesAndSelfTo<Facade.ClientSyncStateLookup>().FromInstance(syncStates).AsSingle();
            // The map objects of the state's entities, and the serializer their views read overridable data with.
            Container.BindInterfacesTo<MapObjectBuilder>().AsSingle();
            Container.Bind<IObjectSerializer>().To<ObjectSerializer>().AsSingle();
            Container.BindInterfacesTo<Facade.EndTurnProvider>().AsSingle();
            Container.BindInterfacesAndSelfTo<SongsOfConquest.Client.Deployment.InMemoryDeploymentUIControllerFactory>().AsSingle();
        }

        // The teams that the game factory built from an online lobby are played by the clients that took their network teams: this client controls
        // the first it holds and the others' are remote; humans on two or more teams play together against the computer.
        private static void HoldTeams(InMemoryAdventureFacade facade, IGame game)
        {
            if (game.isOnline)
            {
                foreach (TeamState team in facade.State.Teams)
                {
                    Fennelia.Networking.Games.Teams.Team network = game.client.Teams.All.FirstOrDefault(x => x.TeamID == team.Id && x.HasClient);
                    if (network != null)
                    {
                        team.ClientId = network.Client;
                        team.IsLocal = network.Clients.Contains(game.client.ClientID);
                    }
                }
                TeamState own = facade.State.Teams.FirstOrDefault(x => x.ClientId == game.client.ClientID);
                if (own != null)
                {
                    facade.TeamsState.LocalTeamInControlId = own.Id;
                }
            }
            if (facade.Teams.HumanControlledTeamsCount >= 2)
            {
                facade.LevelState.StartInfo.Mode = AdventureGameMode.PvE_Turnbased_Human;
            }
        }

        // Starts an online game that goes on in a directly loaded scene on the scene's first frame, as the game factory starts the games it builds;
        // a game that the factory started before its teams were there has its host begin the first turn then.
        public class OnlineAdventureStart : ITickable
        {
            private readonly InMemoryAdventureFacade _facade;
            private readonly IGame _game;

            public OnlineAdventureStart(InMemoryAdventureFacade facade, IGame game)
            {
                _facade = facade;
                _game = game;
            }

            public void Tick()
            {
                if (!_facade.IsGameStarted)
                {
                    _facade.Commands.StartGame();
                }
                else if (_game.isHosting && _game.server is LocalServer host)
                {
                    host.BeginFirstTurn(_facade);
                }
            }
        }

        // The host's clock of a timed turn runs with the adventure scene's frames.
        public class TurnClock : ITickable
        {
            private readonly InMemoryAdventureFacade _facade;
            private readonly IGame _game;

            public TurnClock(InMemoryAdventureFacade facade, IGame game)
            {
                _facade = facade;
                _game = game;
            }

            public void Tick() => (_game.server as LocalServer)?.TickTurnTime(_facade, Time.unscaledDeltaTime);
        }

        // The game's server goes on with the adventure once its scene runs again: a battle fought meanwhile in the battle scene is carried
        // out, and the map's triggers go on, as soon as the client has loaded the scene and holds no incoming commands back (as it does
        // while the post-battle menu or a trigger's message is open).
        public class BattleAftermath : ITickable
        {
            private readonly InMemoryAdventureFacade _facade;
            private readonly SongsOfConquest.Client.ICommandWaiter _commandWaiter;
            private bool _isLoaded;

            public BattleAftermath(InMemoryAdventureFacade facade, SongsOfConquest.Client.ICommandWaiter commandWaiter, SongsOfConquest.Client.ISceneLoadingWaiter sceneLoadingWaiter)
            {
                _facade = facade;
                _commandWaiter = commandWaiter;
                sceneLoadingWaiter.Wait(() => _isLoaded = true);
            }

            public void Tick()
            {
                if (_isLoaded && !_commandWaiter.IsWaiting)
                {
                    _facade.CommandsState.CarryOutFoughtBattle();
                    _facade.CommandsState.GoOnWithTriggers();
                }
            }
        }

        // The game's random events: a windfall of gold that befalls any team, and a storm that costs the Arleon a little wood.
        private static SongsOfConquest.Common.Adventure.RandomEventsManager RandomEvents()
        {
            var events = new SongsOfConquest.Common.Adventure.RandomEventsManager();
            var windfall = new SongsOfConquest.Common.Adventure.RandomEventDefinition("Windfall") { Type = "Kingdom", NameKey = "Adventure/RandomEvents/Windfall/Name", DescriptionKey = "Adventure/RandomEvents/Windfall/Description" };
            windfall.Reward.Options.Add(new SongsOfConquest.Common.Rewards.RewardOption { Resources = { new Resource(ResourceType.Gold, 250) } });
            events.Add(windfall);
            var storm = new SongsOfConquest.Common.Adventure.RandomEventDefinition("Storm", (int)SongsOfConquest.FactionTypes.Arleon) { Type = "Kingdom", NameKey = "Adventure/RandomEvents/Storm/Name", DescriptionKey = "Adventure/RandomEvents/Storm/Description" };
            storm.Penalty.Resources.Add(new Resource(ResourceType.Wood, 5));
            events.Add(storm);
            return events;
        }


        // The two teams' factions sell three units each (for gold, upgraded for more, in stacks of up to 20, drawn by one animated art), as the towns' purchase pages and troop previews need.
        private static void SetUpUnits(FactionLookup factions)
        {
            GameObject art = null;
            for (int factionIndex = 0; factionIndex < 2; factionIndex++)
            {
                var faction = (FactionDefinition)factions.GetFaction(factionIndex);
                if (faction == null || faction.Units.Count >= 3)
                {
                    continue;
                }
                if (art == null)
                {
                    art = new GameObject("UnitArt");
                    art.SetActive(false);
                    art.AddComponent<SongsOfConquest.Client.View.Animation.SpriteAnimator>();
                    Object.DontDestroyOnLoad(art);
                }
                string language = faction.LanguageKey ?? ((FactionTypes)factionIndex).ToString();
                string[] units = { "Militia", "Archer", "Knight" };
                faction.Units.Clear();
                for (int unit = 0; unit < units.Length; unit++)
                {
                    SongsOfConquest.Common.Gamestate.Unit.UnitDefinition Unit(string name, int gold) => new SongsOfConquest.Common.Gamestate.Unit.UnitDefinition(factionIndex, unit, name, language)
                    {
                        Cost = new Cost(new[] { new Cost.CostEntry(ResourceType.Gold, gold) }),
                        Stats = new TroopStats { MaxTroopSize = new StatValue(20) },
                    };
                    faction.Units.Add(new FactionUnitEntry { Vanilla = Unit(units[unit], 10 + unit * 20), Upgraded = Unit(units[unit] + "Upgraded", 15 + unit * 20), Visuals = new UnitVisualDefinition { Prefab = art } });
                }
            }
        }

        // The game keeps a campaign's progress: a mission that the local team wins is completed, with its record (difficulty and rounds), and opens the next one.
        private static void KeepCampaignProgress(InMemoryAdventureFacade facade, ICampaignStateHandler states, SongsOfConquest.Common.Campaign.ICampaignManifest campaigns, IPlayerStatsReader stats)
        {
            CampaignStartInfo mission = facade.LevelState.StartInfo.Campaign;
            facade.CommandsState.OnWinConditionComplete += result =>
            {
                if (result.WinningPartnershipId != facade.Teams.GetPartnershipByTeamId(facade.Teams.LocalTeamInControlId).Id)
                {
                    return;
                }
                var maps = campaigns.GetCampaign(mission.CampaignIdentifier).Maps;
                int index = maps.FindIndex(x => x.Identifier == mission.CampaignLevelIdentifier);
                states.Get(mission.CampaignIdentifier, true).Wait(state =>
                {
                    state.GetLevel(maps[index]).IsCompleted = true;
                    if (index + 1 < maps.Count)
                    {
                        state.GetLevel(maps[index + 1]).IsLocked = false;
                    }
                    states.Save(state);
                });
                stats.ReadonlyStats.Campaigns.MapStats.Add(new CampaignMapStats { Id = mission.CampaignIdentifier + "/" + mission.CampaignLevelIdentifier, Difficulty = mission.CampaignDifficulty, Rounds = facade.Teams.CurrentRound, GamesWon = 1 });
            };
        }

        // A map trigger that shows a message, with its keys named after it, when a commander explores the place.
        private static MapFormat.MapTriggerFormat MessageTrigger(Vector2Int place, MessageTriggerType type, string name)
        {
            return new MapFormat.MapTriggerFormat
            {
                Source = TriggerExecutedCommand.TriggerSource.ExploreMapEntity,
                Position = place,
                Data = new TriggerData { Type = TriggerType.MessageTrigger, MessageData = new MessageTriggerData { Type = type, HeaderKey = "Maps/Adventure/Triggers/" + name + "/Header", BodyKey = "Maps/Adventure/Triggers/" + name + "/Body" } },
            };
        }

        // Two teams, the first local and human, the second an AI (another player in the game takes it, see RemotePlayer); each with two commanders and their troops, a town and resources.
        public static void SetUp(InMemoryAdventureFacade facade)
        {
            var map = new MapFormat(MapSize, MapSize);
            map.Metadata.Name = "Maps/Adventure/Name";
            map.Metadata.Size = new Vector2Int(MapSize, MapSize);
            map.Metadata.Image = new ImageData { Texture = new Texture2D(MapSize, MapSize) };
            map.Metadata.TypeOfMusic = MusicType.Peaceful;
            // A clear day with a breeze.
            map.Metadata.DefaultAtmosphereCondition = new Fennelia.AtmosphereNS.AtmosphereCondition { time = 1f, wind = 0.3f };
            facade.LevelState.Map = map;
            facade.LevelState.StartInfo.Mode = AdventureGameMode.SoloSkirmish;
            facade.MapSettings = new SongsOfConquest.Common.Lobby.MapSettings();
            // The two factions' towns, the dwelling, the market and the library, as the game's maps have them.
            foreach (var blueprint in AdventureContent.Blueprints())
            {
                facade.MapEntitiesState.Blueprints[blueprint.Id] = blueprint;
            }
            // The neutral team's mill to claim, a gate on the first commanders' way and a spot of critters.
            var mill = new MapEntityBlueprint(10, "MapEntities/Mill/Name", MapEntityCategory.Building).WithView(MapEntityPrefabs.Mill());
            mill.AddComponentBlueprint(new ClaimableComponent());
            mill.AddComponentBlueprint(AdventureContent.Income(ResourceType.Wood, 5));
            var gate = new MapEntityBlueprint(11, "MapEntities/Gate/Name", MapEntityCategory.Building).WithView(MapEntityPrefabs.Gate());
            var critters = new MapEntityBlueprint(12, "MapEntities/Critters/Name", MapEntityCategory.Building).WithView(MapEntityPrefabs.CritterSpot());
            // The neutral team is the computer's.
            facade.Teams.Create(InMemoryAdventureFacade.FirstNeutralTeamId, 0, 0, "Neutral", null, 0).AiMode = SongsOfConquest.Common.Ai.AiMode.Advanced;
            foreach ((MapEntityBlueprint blueprint, byte x, byte y) in new[] { (mill, (byte)12, (byte)9), (gate, (byte)5, (byte)7), (critters, (byte)10, (byte)10) })
            {
                facade.MapEntitiesState.Blueprints[blueprint.Id] = blueprint;
                IMapEntity neutral = facade.MapEntities.CreateState(new MapEntityFormat(x, y, blueprint.Id), InMemoryAdventureFacade.FirstNeutralTeamId);
                if (blueprint == mill)
                {
                    // The map names the mill.
                    ((MapEntity)neutral).CustomNameKey = "MapEntities/Names/Millbrook";
                }
                facade.MapEntities.AddState(neutral);
            }
            if (facade.WielderLookup is WielderLookup wielders)
            {
                AdventureContent.AddCommanders(wielders, 2);
            }
            IMapEntity firstTown = null;
            for (int teamId = 0; teamId < 2; teamId++)
            {
                var resources = new TeamResourcesState();
                resources.GetResource(ResourceType.Gold).Amount = 1500 - teamId * 500;
                resources.GetResource(ResourceType.Wood).Amount = 20;
                resources.GetResource(ResourceType.Stone).Amount = 10;
                // The first team plays Arleon, as does the second.
                var team = (TeamState)facade.Teams.Create(teamId, teamId, teamId == 0 ? (int)FactionTypes.Arleon : teamId, "Team " + (teamId + 1), resources, 4);
                team.AiMode = teamId == 0 ? SongsOfConquest.Common.Ai.AiMode.Player : SongsOfConquest.Common.Ai.AiMode.Advanced;
                facade.TeamsState.InteractionStates[teamId] = teamId == 0 ? TeamInteractionState.Outside : TeamInteractionState.AiControlsUnit;
                for (int i = 0; i < 2; i++)
                {
                    var commander = facade.Commanders.CreateStartingCommanderInFull(new CommanderReference(AdventureContent.Commander(teamId, i)),
                        new SongsOfConquest.Server.Gamestate.Facade.CommanderSpawnPoint { TeamId = teamId, Position = AdventureContent.CommanderPlace(teamId, i) }, null, false);
                    facade.Commanders.Add(commander.commander);
                    commander.troops.ForEach(facade.Troops.Add);
                    commander.artifacts.ForEach(facade.Artifacts.Add);
                }
                IMapEntity entity = facade.MapEntities.CreateState(AdventureContent.TownPlace(teamId), teamId);
                facade.MapEntities.AddState(entity);
                firstTown = firstTown ?? entity;
            }
            // A build site of the first team's town, beside it, where the town rises to its next level.
            var buildSite = new MapEntityBlueprint(7, "MapEntities/BuildSite/Name", MapEntityCategory.Building).WithView(MapEntityPrefabs.BuildSite());
            buildSite.AddComponentBlueprint(new ActionProviderComponent { ActionProviders = { new BuildOnBuildSiteActionProvider { Buildings = { firstTown.BlueprintId } } } });
            facade.MapEntitiesState.Blueprints[buildSite.Id] = buildSite;
            var buildSiteEntity = (MapEntity)facade.MapEntities.CreateState(new MapEntityFormat(3, 5, buildSite.Id), 0);
            buildSiteEntity.AddComponent(new IsBuildSiteComponent());
            facade.MapEntities.AddState(buildSiteEntity);
            facade.MapEntitiesState.SetParent(buildSiteEntity.Id, firstTown.Id);
            // Exploring the critters' spot tells its story, then shows it letterboxed; at the stronghold its keeper speaks.
            map.Contents.Triggers.Add(MessageTrigger(new Vector2Int(10, 10), MessageTriggerType.StoryText, "Critters"));
            map.Contents.Triggers.Add(MessageTrigger(new Vector2Int(10, 10), MessageTriggerType.LetterboxStoryText, "CrittersLetterbox"));
            var keeper = new SongsOfConquest.Common.Dialogue.DialogueDefinition();
            keeper.Entries.Add(new SongsOfConquest.Common.Dialogue.DialogueDefinitionEntry { Person = SongsOfConquest.Common.Dialogue.PersonaTypes.DirieStronghold, Message = "Maps/Adventure/Triggers/Stronghold/Greeting" });
            keeper.Entries.Add(new SongsOfConquest.Common.Dialogue.DialogueDefinitionEntry { Person = SongsOfConquest.Common.Dialogue.PersonaTypes.Commander, Message = "Maps/Adventure/Triggers/Stronghold/Answer" });
            map.Contents.Triggers.Add(new MapFormat.MapTriggerFormat { Source = TriggerExecutedCommand.TriggerSource.ExploreMapEntity, Position = new Vector2Int(1, 8), Data = new TriggerData { Type = TriggerType.DialogueTrigger, DialogueDefinition = keeper } });
            // The first team's library with its research, and its stronghold, which gives troops each week.
            facade.MapEntities.AddState(facade.MapEntities.CreateState(new MapEntityFormat(1, 1, AdventureContent.LibraryId), 0));
            var stronghold = new MapEntityBlueprint(60, "MapEntities/Stronghold/Name", MapEntityCategory.Residential);
            facade.MapEntitiesState.Blueprints[stronghold.Id] = stronghold;
            var strongholdEntity = (MapEntity)facade.MapEntities.CreateState(new MapEntityFormat(1, 8, stronghold.Id), 0);
            var strongholdLevel = new EntityLevel { MaxLevel = 3 };
            strongholdLevel.SetLevel(2);
            strongholdEntity.AddComponent(strongholdLevel);
            facade.MapEntities.AddState(strongholdEntity);
            var archer = new TroopReference(0, 1, TroopUpgradeType.None);
            InMemoryMapEntities.AddRecruitment(strongholdEntity, new TownRecruitmentPoolComponent(), archer);
            // Either side of the stronghold, its two barracks that produce its archers.
            facade.MapEntities.AddState(facade.MapEntitiesState.CreateBarracks(strongholdEntity, 0, 8, archer));
            facade.MapEntities.AddState(facade.MapEntitiesState.CreateBarracks(strongholdEntity, 2, 8, archer));
            // Beside the first team: a dwelling of the faction's third unit, an artifact market with one artifact for sale, and a small army of the neutral team.
            facade.MapEntities.AddState(facade.MapEntities.CreateState(new MapEntityFormat(8, 3, AdventureContent.DwellingId), -1));
            facade.MapEntities.AddState(facade.MapEntities.CreateState(new MapEntityFormat(9, 8, AdventureContent.MarketId), -1));
            // A magic gate, still locked, east of the first team.
            var magicGate = new MapEntityBlueprint(13, "MapEntities/MagicGate/Name", MapEntityCategory.Building);
            facade.MapEntitiesState.Blueprints[magicGate.Id] = magicGate;
            var magicGateEntity = (MapEntity)facade.MapEntities.CreateState(new MapEntityFormat(9, 5, magicGate.Id), -1);
            magicGateEntity.AddComponent(new MagicGateComponent());
            facade.MapEntities.AddState(magicGateEntity);
            // South of the first team, a row of map objects that raise world popups: a shrine offering a choice of blessings, a sage who
            // teaches for gold, a hermit's message, a signpost's hint and a teleporter to two far places.
            var popups = new[]
            {
                (14, "Shrine", new WorldPopupComponent { Kind = WorldPopupKind.Choice, Answers = { "MapEntities/Shrine/Valour", "MapEntities/Shrine/Wisdom" }, Experience = { 100, 500 } }),
                (15, "Sage", new WorldPopupComponent { Kind = WorldPopupKind.Confirm, Experience = { 300 }, Cost = new Cost(new[] { new Cost.CostEntry(ResourceType.Gold, 100) }) }),
                (16, "Hermit", new WorldPopupComponent { Kind = WorldPopupKind.CustomMessage, Answers = { "MapEntities/Hermit/Leave", "MapEntities/Hermit/Listen" }, Experience = { 100 } }),
                (17, "Signpost", new WorldPopupComponent { Kind = WorldPopupKind.Hint }),
                (18, "Teleporter", new WorldPopupComponent { Kind = WorldPopupKind.Teleport, Destinations = { new Vector2Int(2, 10), new Vector2Int(14, 2) } }),
            };
            foreach ((int id, string name, WorldPopupComponent popup) in popups)
            {
                popup.Header = "MapEntities/" + name + "/Header";
                popup.Body = "MapEntities/" + name + "/Body";
                var blueprint = new MapEntityBlueprint((ushort)(20 + id), "MapEntities/" + name + "/Name", MapEntityCategory.Building);
                if (name == "Shrine")
                {
                    blueprint.WithView(MapEntityPrefabs.Shrine());
                }
                facade.MapEntitiesState.Blueprints[blueprint.Id] = blueprint;
                var entity = (MapEntity)facade.MapEntities.CreateState(new MapEntityFormat((byte)(id - 6), 11, blueprint.Id), -1);
                entity.AddComponent(popup);
                facade.MapEntities.AddState(entity);
            }
            if (facade.WielderLookup is WielderLookup lookup && !lookup.HasByName("Hostile0"))
            {
                lookup.Add(new CommanderDefinition("Hostile0", -1, "Commanders/Hostile0/Name"));
            }
            var hostile = new CommanderState(facade.State.TakeId(), new CommanderReference("Hostile0"))
            {
                TeamId = InMemoryAdventureFacade.FirstNeutralTeamId,
                Name = "Commanders/Hostile0/Name",
                Position = new Vector2Int(12, 5),
                // A hostile army: troops with no wielder leading them.
                IsEmpty = true,
            };
            facade.Commanders.Add(hostile);
            facade.TroopsState.Create(new TroopReference(0, 0, TroopUpgradeType.None), 3, hostile.Id, TroopParentType.Commander, 0);
            // Each town's parts: its rounds to raze and convert, its defence tower and its barracks.
            foreach (IMapEntity town in facade.MapEntities.All.Where(e => e.Category == MapEntityCategory.Town).ToList())
            {
                facade.MapEntitiesState.CreateTownParts(town).ToList().ForEach(facade.MapEntities.AddState);
            }
            // Each team plays in a partnership of its own.
            facade.Teams.AddPartnershipStates(facade.Teams.All.ToDictionary(t => t.Id, t => new System.Collections.Generic.List<int> { t.Id }));
            facade.TeamsState.ReplaceRoundData(facade.CreateRoundData(TurnStyle.Standard));
            // A rock rises far from both teams, too steep for any commander to climb.
            facade.LevelState.Elevations[new Vector2Int(25, 25)] = 2;
            // Each team has seen what its commanders see, as the game factory's first exploration does.
            facade.LevelState.InitialTeamExploration();
        }
    }
}
