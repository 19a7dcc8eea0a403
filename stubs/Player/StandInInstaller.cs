// Stand-in for the game's own project installers: binds the stand-ins of the platforms and of the game's other layers.
using System.Linq;
using Fennelia.GameConfig;
using Fennelia.Networking;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Artifacts;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Campaign;
using SongsOfConquest.Common.Gamestate.Facade;
using SongsOfConquest.Common.Gamestate.Global;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Research;
using SongsOfConquest.Common.Skills;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using SongsOfConquest.SocialPlatforms;
using Zenject;

namespace EnginePlayer
{
    public class StandInInstaller : Installer<StandInInstaller>
    {
        public override void InstallBindings()
        {
            PlatformInstaller.Install(Container);

            Container.BindInterfacesTo<UnityPlayerPrefs>().AsSingle();
            Container.BindInterfacesTo<UnityTime>().AsSingle();
            Container.BindInterfacesTo<NewtonsoftJsonSerializer>().AsSingle();

            Container.BindInterfacesTo<LocalizationHandler>().AsSingle();
            Container.BindInterfacesTo<LanguageManifest>().AsSingle();
            Container.BindInterfacesAndSelfTo<SoundManager>().AsSingle();
            // The music keeps playing across scenes: each scene's music player sets its type and faction.
            Container.BindInterfacesTo<SongsOfConquest.Client.Gamestate.MusicManager>().AsSingle();
            Container.Bind<LobbyServer>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Common.Utilities.AddonManager>().AsSingle();
            Container.BindInterfacesTo<LavaNetManager>().AsSingle();
            Container.BindInterfacesTo<NetworkProjectUpdater>().AsSingle();

            Container.BindInterfacesAndSelfTo<InMemoryGameSaver>().AsSingle();
            Container.BindInterfacesTo<InMemoryGameLoader>().AsSingle();
            Container.BindInterfacesTo<FactionLookup>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Common.Gamestate.TeamColorManifest>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Utilities.CameraLookup>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Common.Army.ArmyFactory>().AsSingle();
            Container.BindInterfacesTo<WielderLookup>().AsSingle();
            Container.BindInterfacesTo<TroopLookup>().AsSingle();
            Container.BindInterfacesTo<SkillLookup>().AsSingle();
            Container.BindInterfacesTo<ArtifactLookup>().AsSingle();
            Container.BindInterfacesTo<BacteriaLookup>().AsSingle();
            Container.BindInterfacesTo<ResearchLookup>().AsSingle();
            Container.BindInterfacesTo<CampaignManifest>().AsSingle();
            Container.BindInterfacesTo<CampaignStateHandler>().AsSingle();
            Container.BindInterfacesTo<GameConfig>().AsSingle();
            // What each team of a new game starts with.
            foreach ((string resource, int amount) in new[] { ("Gold", 1500), ("Wood", 20), ("Stone", 10) })
            {
                ((GameConfig)Container.Resolve<IGameConfig>()).SetPermanentValue("resources.startingResources." + resource, amount.ToString());
            }
            Container.BindInterfacesTo<SongsOfConquest.Common.Ai.AiSettings>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Common.Ai.AiDifficultySettings>().AsSingle();
            Container.Bind<SongsOfConquest.Common.Ai.DebugTrackValues>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Server.Adventure.Map.Provider.RandomMapGenerator>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Common.Map.MapEntityManifestRetriever>().AsSingle();
            // The map-object blueprints of the game, which the server's adventure state builds map entities from.
            Container.Bind<SongsOfConquest.Common.Entities.MapEntityManifest>().FromInstance(ScriptableObject.CreateInstance<SongsOfConquest.Common.Entities.MapEntityManifest>()).AsSingle();
            foreach (var blueprint in AdventureContent.Blueprints())
            {
                Container.Resolve<SongsOfConquest.Common.Entities.MapEntityManifest>().Add(blueprint);
            }
            Container.BindInterfacesTo<SongsOfConquest.Common.Map.ObjectSerializer>().AsSingle();
            Container.BindInterfacesAndSelfTo<SongsOfConquest.Server.Adventure.Map.Provider.AdventureMapProvider>().AsSingle();
            Container.BindInterfacesAndSelfTo<SongsOfConquest.Server.Adventure.Map.Provider.ModAdventureMapSubprovider>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Common.PlayerStatsReader>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Common.Lobby.LobbyStateFactory>().AsSingle();
            Container.BindInterfacesAndSelfTo<SongsOfConquest.InternalLevelSerializer>().AsSingle();
            // The battle levels of the game: an open field and a town's walls under siege.
            Container.Resolve<SongsOfConquest.InternalLevelSerializer>().Add(LevelType.Battle, "Battle/Field");
            Container.Resolve<SongsOfConquest.InternalLevelSerializer>().Add(LevelType.Battle, "Battle/Siege", SongsOfConquest.Common.Map.MapType.Siege);
            Container.Bind<SongsOfConquest.ILocalLevelSerializer>().To<SongsOfConquest.LocalLevelSerializer>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.DebugLog>().AsSingle();
            Container.BindInterfacesAndSelfTo<SongsOfConquest.Common.BattleOnly.BattleOnlyArmyFileSerializer>().AsSingle();
            Container.BindInterfacesAndSelfTo<SongsOfConquest.Common.BattleOnly.BattleOnlyCommanderLookup>().AsSingle();
            Container.BindInterfacesAndSelfTo<SongsOfConquest.Common.BattleOnly.BattleOnlyUtility>().AsSingle();
            Container.BindInterfacesTo<SongsOfConquest.Common.Battle.Simulation.Troop.TroopAbilityManifest>().AsSingle();
            Container.BindInterfacesTo<SpellManifest>().FromInstance(ScriptableObject.CreateInstance<SpellManifest>()).AsSingle();
            // The encrypted build settings (cipher text, key, initialization vector): empty here, and never decoded.
            Container.Bind<byte[][]>().FromInstance(new[] { new byte[0], new byte[0], new byte[0] }).AsSingle();
            // The game's languages; the last one only for developers' content profiles.
            foreach (var language in new[] { new Language("en", ContentProfileType.Playtest), new Language("de", ContentProfileType.Playtest), new Language("fr", ContentProfileType.Playtest), new Language("pseudo", ContentProfileType.Developer75) })
            {
                ((LanguageManifest)Container.Resolve<ILanguageManifest>()).Add(language);
            }
            // A little of the game's data, so the pages that list it (the codex) have two entries of each kind from the start.
            ((SkillLookup)Container.Resolve<ISkillLookup>()).Add(new SkillDefinition(SkillTypes.Command, SkillVariant.Normal));
            ((SkillLookup)Container.Resolve<ISkillLookup>()).Add(new SkillDefinition(SkillTypes.Command, SkillVariant.Power));
            ((ArtifactLookup)Container.Resolve<IArtifactLookup>()).Add(new ArtifactDataDefinition(1, "Artifacts/Crown", ArtifactSlot.Helm));
            ((ArtifactLookup)Container.Resolve<IArtifactLookup>()).Add(new ArtifactDataDefinition(2, "Artifacts/Circlet", ArtifactSlot.Helm));
            foreach ((int id, string name) in new[] { (1, "Spells/Spark"), (2, "Spells/Frost") })
            {
                var spell = new SpellDefinition(id, name);
                spell.Cost.Add(new EssenceCost(SongsOfConquest.Common.Gamestate.EssenceType.Arcana, 40));
                ((SpellManifest)Container.Resolve<ISpellsLookup>()).Add(spell);
            }
            // Two factions with their units; the neutral one has no wielders, as in the game.
            var factions = (FactionLookup)Container.Resolve<IFactionLookup>();
            // The units' art is blank: one inactive figure kept across scenes; they cost gold.
            SongsOfConquest.Common.Economy.Cost Gold(int amount) => new SongsOfConquest.Common.Economy.Cost(new[] { new SongsOfConquest.Common.Economy.Cost.CostEntry(SongsOfConquest.Common.Economy.ResourceType.Gold, amount) });
            var art = new GameObject("UnitArt");
            art.SetActive(false);
            Object.DontDestroyOnLoad(art);
            foreach (FactionTypes type in new[] { FactionTypes.Neutral, FactionTypes.Arleon })
            {
                var faction = new FactionDefinition((int)type, "Factions/" + type) { LanguageKey = type.ToString(), IsPlayable = type != FactionTypes.Neutral, Visuals = new SongsOfConquest.Client.View.VisualDefinitions.VisualFactionDefinition() };
                foreach ((string unit, int gold) in faction.IsPlayable ? new[] { ("Militia", 10), ("Archer", 30) } : new[] { ("Militia", 10) })
                {
                    // Each unit's figure on the adventure map is a prefab of its own.
                    var figure = new UnitVisualDefinition { Prefab = art, AdventurePrefab = new GameObject(type + unit, false, null, UnityEngine.SceneManagement.SceneManager.AssetStore) };
                    faction.Units.Add(new FactionUnitEntry { Vanilla = new SongsOfConquest.Common.Gamestate.Unit.UnitDefinition((int)type, faction.Units.Count, unit, type.ToString()) { Cost = Gold(gold) }, Visuals = figure });
                }
                factions.AddFaction(faction);
            }
            // Arleon's variants of the interface's art, by the name of the sprite each replaces.
            foreach (string name in new[] { "ButtonFrame", "BannerColorable" })
            {
                Sprite sprite = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), Vector2.zero);
                sprite.name = name;
                SongsOfConquest.Client.UI.FactionUIMapping.Instance.Register((int)FactionTypes.Arleon, name, sprite);
            }
            ((WielderLookup)Container.Resolve<IWielderLookup>()).Add(new CommanderDefinition("Ela", (int)FactionTypes.Arleon, "Wielders/Ela"));
            ((WielderLookup)Container.Resolve<IWielderLookup>()).Add(new CommanderDefinition("Rowan", (int)FactionTypes.Arleon, "Wielders/Rowan"));
            // The battlegrounds field Ela with seven troop slots.
            ((SongsOfConquest.Common.BattleOnly.BattleOnlyCommanderLookup)Container.Resolve<SongsOfConquest.Common.BattleOnly.IBattleOnlyCommanderLookup>()).Add(new SongsOfConquest.Common.BattleOnly.BattleOnlyCommanderDefinition { Reference = new CommanderReference("Ela"), Skills = { new SongsOfConquest.Common.Skills.SkillReference(SkillTypes.TroopSize, 7) } });
            // Two campaigns, named by their factions as the campaign select page finds them: the neutral one opens with an intro video.
            // Arleon's has two missions, the first one on two difficulties and with an outro video; each difficulty's level of a mission is one of the game's maps.
            var maps = Container.Resolve<SongsOfConquest.Server.Adventure.Map.Provider.AdventureMapProvider>();
            var neutral = new CampaignDefinition(nameof(FactionTypes.Neutral), FactionTypes.Neutral, CampaignType.Overworld) { Title = "Campaign/Neutral/Title" };
            neutral.Maps.Add(new CampaignMapDefinition("Neutral1") { DisplayName = "Neutral1", WielderIdentifier = "Rowan", IntroVideo = "intro.mp4" });
            var arleon = new CampaignDefinition(nameof(FactionTypes.Arleon), FactionTypes.Arleon, CampaignType.Overworld) { Title = "Campaign/Arleon/Title" };
            arleon.Maps.Add(new CampaignMapDefinition("Arleon1") { DisplayName = "Arleon1", WielderIdentifier = "Ela", OutroVideo = "outro.mp4" });
            arleon.Maps.Add(new CampaignMapDefinition("Arleon2") { DisplayName = "Arleon2", WielderIdentifier = "Rowan" });
            arleon.Maps[0].Paths.Maps[CampaignDifficulty.Hard] = maps.AddCampaignLevel("Arleon1Hard");
            ((CampaignManifest)Container.Resolve<ICampaignManifest>()).Add(neutral);
            ((CampaignManifest)Container.Resolve<ICampaignManifest>()).Add(arleon);
            // A custom campaign, which the custom campaign page lists.
            var custom = new CampaignDefinition("Custom1", FactionTypes.Arleon, CampaignType.Custom) { Title = "Campaign/Custom1/Title", Description = "Campaign/Custom1/Description" };
            custom.Maps.Add(new CampaignMapDefinition("Custom1Map") { DisplayName = "Custom1Map", WielderIdentifier = "Ela" });
            foreach (ICampaignMapDefinition map in neutral.Maps.Concat(arleon.Maps).Concat(custom.Maps))
            {
                map.Paths.Maps[CampaignDifficulty.Normal] = maps.AddCampaignLevel(map.Identifier);
            }
            ((CampaignManifest)Container.Resolve<ICampaignManifest>()).Add(custom);
        }
    }
}

namespace EnginePlayer
{
    using System.Linq;
    using SongsOfConquest.Client.Battle;
    using SongsOfConquest.Common.Ai;
    using SongsOfConquest.Common.Battle;
    using SongsOfConquest.Common.Gamestate;

    // The battle the game's client context would hand the battle scene: the two armies it was set up from (the battlegrounds), the
    // two commanders of an attack in the adventure, or else the local attacker against a computer defender (a rider), one troop each; the
    // computer's side is played by the battle AI stand-in.
    public class BattleStandInInstaller : Installer<BattleStandInInstaller>
    {
        public override void InstallBindings()
        {
            // Loaded through the scene loader, the game and where it runs are bound already; loaded directly, a local game is made.
            if (!Container.HasBinding<IGame>())
            {
                IGame localGame = null;
                Container.Resolve<ILavaNetManager>().CreateLocalGame().Wait(response => localGame = response.value);
                Container.Bind<IGame>().FromInstance(localGame).AsSingle();
            }
            if (!Container.HasBinding<NetworkLocation>())
            {
                Container.Bind<NetworkLocation>().FromInstance(NetworkLocation.Local).AsSingle();
            }
            IGame game = Container.Resolve<IGame>();
            // Set up from two armies (the battlegrounds), the battle fields their troops and commanders, and the teams the local client joined are played here;
            // otherwise the local attacker meets a computer defender (a rider), one troop each.
            var setup = Container.HasBinding<SongsOfConquest.Client.Battle.AsyncOperations.AOSetupBattle.Settings>() ? Container.Resolve<SongsOfConquest.Client.Battle.AsyncOperations.AOSetupBattle.Settings>() : null;
            // Started by an attack in the adventure, the battle's sides are the attacking and defending commanders with their troops,
            // each played here if its team is the adventure's local human team; a quick battle leaves the attacker's side to the computer too.
            var adventure = game.server?.Context.GetInstance<SongsOfConquest.Common.Gamestate.Facade.InMemoryAdventureFacade>();
            var fought = setup == null ? adventure?.CommandsState.InitiatedBattle : null;
            CommanderState[] sides = fought == null ? null : new[] { adventure.CommandersState.Find(fought.Value.Attacker), adventure.CommandersState.Find(fought.Value.Defender) };
            bool IsLocal(int teamId) => sides != null ? adventure.Teams.GetIsLocal(sides[teamId].TeamId) && adventure.TeamsState.Find(sides[teamId].TeamId).AiMode == AiMode.Player && !(teamId == 0 && fought.Value.Quick)
                : setup == null ? teamId == 0 : game.server?.Teams.Get(teamId)?.Clients.Contains(game.client.ClientID) == true;
            // A side is a human player's if its team is a human team of the adventure, or (in the battlegrounds) one a client joined.
            bool IsHuman(int teamId) => sides != null ? adventure.TeamsState.Find(sides[teamId].TeamId).AiMode == AiMode.Player
                : setup != null && game.server?.Teams.Get(teamId)?.HasClient == true;
            // The scene's game mode: a battle of the adventure or one of its own (the battlegrounds, or loaded directly).
            GameMode mode = sides != null ? GameMode.Battle : GameMode.BattleOnly;
            var battle = new InMemoryBattle();
            var attacker = new TeamState(0) { Name = "Attacker", AiMode = IsLocal(0) ? AiMode.None : AiMode.Advanced, IsLocal = IsLocal(0) };
            var defender = new TeamState(1) { Name = "Defender", AiMode = IsLocal(1) ? AiMode.None : AiMode.Advanced, IsLocal = IsLocal(1) };
            battle.SetTeams(attacker, defender);
            battle.SetTeamClient(0, IsLocal(0) ? 0 : -1, IsLocal(0));
            battle.SetTeamClient(1, IsLocal(1) ? 0 : -1, IsLocal(1));
            // The adventure's stacks that the battle's troops stand for, and each fielded troop's stack.
            var stacks = sides?.Select(side => adventure.TroopsState.GetForCommander(side.Id).ToArray()).ToArray();
            var fielded = new System.Collections.Generic.Dictionary<BattleTroopState, int>();
            var armies = stacks != null
                ? stacks.Select(stack => stack.Select(t => new TroopReference(t.Reference, t.Stats.Size)).ToArray()).ToArray()
                : setup == null
                ? new[] { new[] { new TroopReference() }, new[] { EnginePlayer.UnitFigures.Rider((FactionLookup)Container.Resolve<IFactionLookup>(), 0) } }
                : new[] { setup.AttackerArmy.Troops.Where(x => x.Size > 0).ToArray(), setup.DefenderArmy.Troops.Where(x => x.Size > 0).ToArray() };
            for (int team = 0; team < 2; team++)
            {
                for (int index = 0; index < armies[team].Length; index++)
                {
                    // A side of an adventure's battle stands where the pre-battle deployment placed it.
                    Vector2Int? placed = sides != null && adventure.CommandsState.BattlePlacements.TryGetValue(sides[team].Id, out var placements) ? placements.FirstOrDefault(x => x.TroopIndex == index)?.Position : null;
                    var troop = battle.AddTroop(team, armies[team][index], placed ?? new Vector2Int(team == 0 ? 1 : 8, 1 + index), setup == null && sides == null ? 10 : armies[team][index].Size);
                    troop.Stats.Movement = new BattleStat(4);
                    troop.Stats.Damage = new BattleStat(1);
                    troop.Stats.MaxHealth = new BattleStat(3);
                    if (stacks != null)
                    {
                        fielded[troop] = stacks[team][index].Id;
                    }
                }
            }
            // Two spells that strike one enemy (for twice their cost in damage, with an effect of their own), paid with the essence the commanders gather (and the battle cheat adds).
            var spells = (SpellManifest)Container.Resolve<ISpellsLookup>();
            foreach (var cost in new[] { 5, 10 })
            {
                var spell = new SpellDefinition(100 + cost, "BattleSpell" + cost) { Tiers = { new SpellTier { Target = SpellTargetType.SingleEnemy, Damage = 2 * cost, BattleSpecialEffect = 100 + cost } } };
                spell.Cost.Add(new EssenceCost(EssenceType.Regular, cost));
                spells.Add(spell);
            }
            var wielders = (WielderLookup)Container.Resolve<IWielderLookup>();
            wielders.Add(new CommanderDefinition("BattleAttacker", 0, "BattleAttacker"));
            wielders.Add(new CommanderDefinition("BattleDefender", 1, "BattleDefender"));
            var factions = (FactionLookup)Container.Resolve<IFactionLookup>();
            if (factions.GetFaction(0) == null)
            {
                factions.AddFaction(new FactionDefinition(0, "Factions/Arleon") { Visuals = new SongsOfConquest.Client.View.VisualDefinitions.VisualFactionDefinition() });
            }
            // A random commander is resolved to one of its army's faction before the battle is built.
            foreach (var army in setup == null ? new ArmyReference[0] : new[] { setup.AttackerArmy, setup.DefenderArmy }.Where(x => x.Commander == null || x.Commander.IsRandom))
            {
                var pool = wielders.GetByFaction(army.Faction).ToArray();
                army.Commander = new CommanderReference(pool[Fennelia.Utilities.Random.Range(0, pool.Length)]);
            }
            var client = new InMemoryClientBattle(battle)
            {
                Attacker = sides?[0] ?? new CommanderState(0, setup?.AttackerArmy.Commander ?? new CommanderReference { Name = "BattleAttacker" }) { TeamId = 0, SpellbookQuickbar = new[] { 105, 110 } },
                Defender = sides?[1] ?? new CommanderState(1, setup?.DefenderArmy.Commander ?? new CommanderReference { Name = "BattleDefender" }) { TeamId = 1 },
                // The battle's level (picked in the army creator) gives the kind of map it is fought on.
                MapType = Container.Resolve<SongsOfConquest.InternalLevelSerializer>().GetMapType(setup?.Level),
                // A battle of two human sides (hotseat, online or two human teams of the adventure) is player-versus-player.
                GameMode = IsHuman(0) && IsHuman(1) ? GameMode.PlayerVsPlayer : mode,
            };
            // The end of a battle of the adventure's commanders goes to the adventure with the units left of each stack (after the client's
            // facade has named the sides' commanders in the result).
            if (stacks != null)
            {
                battle.OnBattleResult += result => adventure.CommandsState.EndBattle(result, fielded.ToDictionary(x => x.Value, x => x.Key.Stats.Size));
            }
            // A siege is fought before a town's gate, which troops can break down.
            if (client.MapType == SongsOfConquest.Common.Map.MapType.Siege)
            {
                var gate = new SongsOfConquest.Common.Entities.MapEntity(client.NextMapEntityId, new SongsOfConquest.Common.Entities.MapEntityBlueprint(1, "MapEntities/Gate/Name", SongsOfConquest.Common.Entities.Adventure.MapEntityCategory.Building).WithView(EnginePlayer.MapEntityPrefabs.BattleGate()), new Vector2Int(4, 1));
                gate.AddComponent(new SongsOfConquest.Common.Entities.BattleDestructibleComponent(30));
                client.AddMapEntity(gate);
                client.DefendersGateId = gate.Id;
            }
            Fennelia.Cartography.CartographyContextInstaller.Install(Container, default, default, client.Width);
            Container.BindInterfacesTo<Fennelia.Pathfinding.PathfinderCacheProvider>().AsSingle();
            // The battlefield's ground: one quad under all its tiles.
            Container.BindInterfacesTo<SongsOfConquest.Client.Effects.GroundQuad>().AsSingle().WithArguments(new Material(Shader.Find("Unlit/Texture")), new Vector2(client.Width, client.Width), -0.01f, 0, true);
            Container.BindInterfacesTo<SongsOfConquest.Utilities.CameraLookup>().AsSingle();
            Container.BindInstance(battle).AsSingle();
            Container.BindInterfacesAndSelfTo<InMemoryClientBattle>().FromInstance(client).AsSingle();
            if (!Container.HasBinding<GameMode>())
            {
                Container.BindInstance(mode).AsSingle();
            }
            Container.BindInterfacesTo<InMemoryBattleAi>().AsSingle();
            Container.BindInterfacesAndSelfTo<SongsOfConquest.Server.Battle.BattleTurnTimerManager>().FromInstance(new SongsOfConquest.Server.Battle.BattleTurnTimerManager(90f, battle)).AsSingle();
            // A battle of no adventure (loaded directly) is the game's own: this player takes the attacking team, the computer the other.
            if (setup == null && sides == null && game.server != null && game.server.Teams.Get(0) == null)
            {
                game.server.Teams.SetName(0, attacker.Name);
                game.server.Teams.ForceJoin(game.client.ClientID, 0);
                game.server.Teams.SetName(1, defender.Name);
                game.server.Teams.SetComputerControlled(1, true);
            }
            // A battle-only game's client knows its battle-only lobby, whose teams are the game's.
            DiContainer gameClient = game.client?.Context.Container;
            if (mode == GameMode.BattleOnly && gameClient != null && !gameClient.HasBinding<SongsOfConquest.Common.BattleOnly.ICommonBattleOnlyLobbyFacade>())
            {
                gameClient.Bind<SongsOfConquest.Common.BattleOnly.ICommonBattleOnlyLobbyFacade>().FromInstance(new SongsOfConquest.Common.BattleOnly.BattleOnlyLobbyFacade(game));
            }
            // The game's server works on the scene's battle.
            DiContainer server = game.server?.Context.Container;
            if (server != null && !server.HasBinding<InMemoryBattle>())
            {
                server.BindInterfacesAndSelfTo<InMemoryBattle>().FromInstance(battle).AsSingle();
                server.BindInterfacesAndSelfTo<InMemoryClientBattle>().FromInstance(client).AsSingle();
            }
            Container.Bind<SongsOfConquest.Common.Battle.Debugging.BattleStateDebugger>().AsSingle();
            if (!Container.HasBinding<ITime>())
            {
                Container.BindInterfacesTo<UnityTime>().AsSingle();
            }
        }
    }
}

namespace EnginePlayer
{
    // The dialogue tester scene's own binding, installed after the dialogue menu's: its dialogues run without a camera that follows the speakers.
    public class DialogueTesterInstaller : Zenject.MonoInstaller<DialogueTesterInstaller>
    {
        public override void InstallBindings()
        {
            Container.Rebind<SongsOfConquest.Client.Menu.IDialogueCameraManager>().To<SongsOfConquest.Client.Menu.DebugDialogueCameraManager>().AsSingle();
            // The wielder that the tester's sample dialogue speaks with.
            var wielders = (SongsOfConquest.Common.WielderLookup)Container.Resolve<SongsOfConquest.Common.IWielderLookup>();
            if (!wielders.HasByName("Cecilia"))
            {
                wielders.Add(new SongsOfConquest.Common.CommanderDefinition("Cecilia", (int)SongsOfConquest.FactionTypes.Arleon, "Wielders/Cecilia"));
            }
        }
    }
}

namespace EnginePlayer
{
    // The main menu scene's tooltips, on which its pages and the lobby draw: the details drawer and the tooltip manager that draws a hovered widget's details.
    public class MenuTooltipInstaller : Zenject.MonoInstaller<MenuTooltipInstaller>
    {
        [SerializeField] private SongsOfConquest.Common.Details.DetailsComponentManifest _detailsComponentManifest;
        [SerializeField] private SongsOfConquest.Client.Menu.MenuIconManifest _menuIconManifest;
        [SerializeField] private SongsOfConquest.Client.Menu.Utils.MenuFactoryCollectionSettings _menuFactorySettings;

        public override void InstallBindings()
        {
            SongsOfConquest.Common.Details.DetailsDrawer.Install(Container, _detailsComponentManifest, _menuIconManifest, _menuFactorySettings);
            Container.BindInterfacesTo<SongsOfConquest.Client.Menu.Tooltip.TooltipManager>().AsSingle();
        }
    }
}
