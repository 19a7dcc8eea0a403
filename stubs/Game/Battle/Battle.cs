// Stand-in for the game's battle layer: an in-memory battle of two teams whose troops stand on a grid, set by the caller, and the data types it hands out.
using System;
using System.Collections.Generic;
using System.Linq;
using Fennelia.Networking;
using Fennelia.Pathfinding;
using SongsOfConquest.Client.Battle;
using SongsOfConquest.Client.Battle.Facade;
using MusicType = SongsOfConquest.Client.Gamestate.MusicType;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Map;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Spells;
using UnityEngine;

namespace SongsOfConquest.Common.Battle
{
    public enum BattleOutcome
    {
        Undecided,
        Victory,
        Defeat,
        Draw,
        Win = Victory,
        Loss = Defeat
    }

    public enum BattleType
    {
        None,
        Quick,
        Conquest,
        Cancel = None,
        QuickBattle = Quick,
        Manual = Conquest
    }

    public enum BattleMode
    {
        Local,
        Online
    }

    public enum ThreatLevel
    {
        Trivial,
        Low,
        Moderate,
        High,
        Deadly,
        Legendary
    }

    public enum AttackTrigger
    {
        Normal,
        Retaliation,
        Opportunity,
        Overwatch,
        SpearWall
    }

    // Who issued a battle command: a troop, a commander (spells, debug) or the battle itself.
    public enum BattleCommandOrigin
    {
        TroopId,
        CommanderId,
        Battle
    }

    public enum BattlePathType
    {
        Normal
    }

    // Reach of a troop's attack from where it stands: melee to the next tiles, ranged within its range.
    public static class BattleCalculator
    {
        public static bool GetIsWithinRange(IBattleTroopState troop, Vector2Int target, DamageType type, SongsOfConquest.Client.Battle.Facade.IClientBattleLevelFacade level)
        {
            var distance = Math.Max(Math.Abs(troop.Position.x - target.x), Math.Abs(troop.Position.y - target.y));
            return type == DamageType.Ranged ? troop.GetIsRanged() && distance <= Math.Max(1, troop.Stats.Range.GetValue()) : distance == 1;
        }
    }

    public enum BattleTroopRestriction
    {
        Ammo,
        Reloading
    }

    public enum DamageType
    {
        Regular,
        Melee,
        Ranged
    }

    // One stat of a battle troop: a base value plus a bonus.
    public class BattleStat
    {
        public int Base;
        public int Bonus;

        public BattleStat(int value)
        {
            Base = value;
        }

        public int GetValue()
        {
            return Base + Bonus;
        }
    }

    // Essence amounts per essence kind (the kind is any enum value, e.g. EssenceType.Order).
    public class BattleEssences
    {
        private readonly Dictionary<object, int> _amounts = new Dictionary<object, int>();

        public int GetValue<TEssence>(TEssence essence)
        {
            return _amounts.TryGetValue(essence, out var value) ? value : 0;
        }

        public void SetValue<TEssence>(TEssence essence, int amount)
        {
            _amounts[essence] = amount;
        }
    }

    public class BattleTroopStats
    {
        public int Size;
        public BattleStat MaxHealth = new BattleStat(1);
        public BattleStat Offense = new BattleStat(0);
        public BattleStat Defense = new BattleStat(0);
        public BattleStat Movement = new BattleStat(0);
        public BattleStat Damage = new BattleStat(0);
        public BattleStat Range = new BattleStat(0);
        public BattleEssences Essences = new BattleEssences();
    }

    public interface IBattleTroopState : ICommonTroopState
    {
        int TeamId { get; }
        Vector2Int Position { get; }
        BattleTroopStats Stats { get; }
        int MovesLeft { get; }
        int AttacksMade { get; }
        IReadOnlyCollection<BattleTroopRestriction> Restrictions { get; }
        IReadOnlyCollection<BacteriaOwnerStatus> Statuses { get; }
        bool GetIsAlive();
        bool GetIsRanged();
        bool GetCanAttackMelee();
        bool GetCanAttackRanged();
        bool GetCanAttackOtherTroopMelee(IBattleTroopState other, bool checkStatuses = true);
        bool GetCanAttackOtherTroopRanged(IBattleTroopState other);
        bool GetCanAttackOtherTroopAtAll(IBattleTroopState other);
        bool IsImmuneToMagic();
    }

    // A troop stack in the battle; Size is the number of units left, 0 means dead.
    public class BattleTroopState : IBattleTroopState
    {
        private readonly List<object> _bacterias = new List<object>();

        public BattleTroopState(int id, int teamId, TroopReference reference, Vector2Int position, int size)
        {
            Id = id;
            TeamId = teamId;
            Reference = reference;
            Position = position;
            Stats.Size = size;
        }

        public int Id { get; }
        public int TeamId { get; }
        public TroopReference Reference { get; }
        public Vector2Int Position { get; set; }
        public BattleTroopStats Stats { get; } = new BattleTroopStats();
        public int MovesLeft { get; set; }
        public int AttacksMade { get; set; }
        public bool IsRanged { get; set; }
        public bool ImmuneToMagic { get; set; }
        public int Health { get; set; }
        public IList<object> Bacterias => _bacterias;
        public List<BattleTroopRestriction> RestrictionList { get; } = new List<BattleTroopRestriction>();
        public List<BacteriaOwnerStatus> StatusList { get; } = new List<BacteriaOwnerStatus>();
        public IReadOnlyCollection<BattleTroopRestriction> Restrictions => RestrictionList;
        public IReadOnlyCollection<BacteriaOwnerStatus> Statuses => StatusList;

        public bool GetIsAlive() => Stats.Size > 0;
        public bool GetIsRanged() => IsRanged;
        public bool GetCanAttackMelee() => GetIsAlive();
        public bool GetCanAttackRanged() => GetIsAlive() && IsRanged;
        public bool IsImmuneToMagic() => ImmuneToMagic;

        public bool GetCanAttackOtherTroopMelee(IBattleTroopState other, bool checkStatuses = true)
        {
            return GetCanAttackMelee() && other != null && other.GetIsAlive() && other.TeamId != TeamId;
        }

        public bool GetCanAttackOtherTroopRanged(IBattleTroopState other)
        {
            return GetCanAttackRanged() && other != null && other.GetIsAlive() && other.TeamId != TeamId;
        }

        public bool GetCanAttackOtherTroopAtAll(IBattleTroopState other)
        {
            return GetCanAttackOtherTroopMelee(other) || GetCanAttackOtherTroopRanged(other);
        }
    }

    public class BattleCommanderStatistics
    {
        public int Id;
    }

    public class BattleTeamStatistics
    {
        public int TeamId;
        public BattleOutcome Outcome;
        public BattleCommanderStatistics Commander = new BattleCommanderStatistics();
    }

    // The claim actions an entity offers once its defenders are beaten, by its category.
    public static class FinalizeBattleUtility
    {
        public static void GetActionsForCategory(Entities.Adventure.MapEntityCategory category, List<ClaimMapEntityAction> actions, bool isOccupied, bool isRazed)
        {
            switch (category)
            {
                case Entities.Adventure.MapEntityCategory.Town:
                case Entities.Adventure.MapEntityCategory.Castle:
                case Entities.Adventure.MapEntityCategory.City:
                case Entities.Adventure.MapEntityCategory.CampaignCity:
                case Entities.Adventure.MapEntityCategory.Settlement:
                    actions.Add(isOccupied ? ClaimMapEntityAction.Convert : ClaimMapEntityAction.Occupy);
                    if (!isRazed)
                    {
                        actions.Add(ClaimMapEntityAction.Raze);
                    }
                    actions.Add(ClaimMapEntityAction.Loot);
                    break;
                default:
                    actions.Add(ClaimMapEntityAction.Claim);
                    if (!isRazed)
                    {
                        actions.Add(ClaimMapEntityAction.Break);
                    }
                    break;
            }
        }
    }

    public class BattleStatistics
    {
        public BattleTeamStatistics Attacker = new BattleTeamStatistics();
        public BattleTeamStatistics Defender = new BattleTeamStatistics();
    }

    public interface IBattleResult
    {
        BattleStatistics Statistics { get; }
        int MapEntityId { get; }
        ClaimMapEntityAction[] ClaimActions { get; }
        BattleLoot Loot { get; }
    }

    public class BattleResult : IBattleResult
    {
        public BattleStatistics Statistics { get; set; } = new BattleStatistics();
        public int MapEntityId { get; set; }
        public ClaimMapEntityAction[] ClaimActions { get; set; } = Array.Empty<ClaimMapEntityAction>();
        public BattleLoot Loot { get; set; } = new BattleLoot();
    }

    public struct ThreatLevelResult
    {
        public ThreatLevel threatLevel;
        public float attackerStrength;
        public float defenderStrength;
    }

    public interface IThreatLevelUtility
    {
        ThreatLevelResult GetThreatLevel(ICommanderState attacker, IEnumerable<ITroopState> attackerTroops, ICommanderState defender, IEnumerable<ITroopState> defenderTroops);
    }

    // Compares total troop counts: the more the defender outnumbers the attacker, the higher the threat.
    public class ThreatLevelUtility : IThreatLevelUtility
    {
        public ThreatLevelResult GetThreatLevel(ICommanderState attacker, IEnumerable<ITroopState> attackerTroops, ICommanderState defender, IEnumerable<ITroopState> defenderTroops)
        {
            float attackerStrength = attackerTroops?.Count() ?? 0;
            float defenderStrength = defenderTroops?.Count() ?? 0;
            var ratio = attackerStrength <= 0f ? float.MaxValue : defenderStrength / attackerStrength;
            var level = ratio < 0.25f ? ThreatLevel.Trivial
                : ratio < 0.75f ? ThreatLevel.Low
                : ratio < 1.25f ? ThreatLevel.Moderate
                : ratio < 2f ? ThreatLevel.High
                : ratio < 4f ? ThreatLevel.Deadly
                : ThreatLevel.Legendary;
            return new ThreatLevelResult { threatLevel = level, attackerStrength = attackerStrength, defenderStrength = defenderStrength };
        }
    }

    public static class ThreatLevelExtensions
    {
        // From green for trivial fights to purple for legendary ones.
        public static Color GetColor(this ThreatLevel threatLevel)
        {
            switch (threatLevel)
            {
                case ThreatLevel.Trivial: return new Color(0.5f, 0.8f, 0.5f, 1f);
                case ThreatLevel.Low: return new Color(0.3f, 0.8f, 0.3f, 1f);
                case ThreatLevel.Moderate: return new Color(0.9f, 0.8f, 0.3f, 1f);
                case ThreatLevel.High: return new Color(0.9f, 0.5f, 0.2f, 1f);
                case ThreatLevel.Deadly: return new Color(0.9f, 0.2f, 0.2f, 1f);
                default: return new Color(0.6f, 0.3f, 0.9f, 1f);
            }
        }
    }

    [Serializable]
    public class BattleTroopPlacementDefinition
    {
        public int TroopIndex;
        public Vector2Int Position;
    }

    [Serializable]
    public class BattleSurroundings
    {
        public string Biome;
        public int Seed;
    }

    [Serializable]
    public class BattleLoot
    {
        public ArtifactTypes[] Artifacts = Array.Empty<ArtifactTypes>();
    }

    [Serializable]
    public class PostBattleAction
    {
        public string Name;
    }

    public class QueuedTroop
    {
        public int TroopId;
        public bool IsWaiting;
    }

    // The tooltip of an attackable battle entity: its health left out of its maximum.
    public class BattleEntityDetails : IDetails
    {
        public int HealthLeft;
        public int HealthMax;

        public DetailsFrame Frame => DetailsFrame.Default;
        public bool IsSecondary { get; set; }

        public void Draw(IDetailsDrawer drawer, SongsOfConquest.Common.Localization.ILocalizationHandler loc)
        {
            drawer.AddText(loc.GetText("Battle/Labels/Health", HealthLeft, HealthMax));
        }
    }

    public static class AttackChainFromTargetCommand
    {
        // The chain jumps from the target to the nearest living troops of the target's side, nearest first.
        public static List<IBattleTroopState> GetChainTargets(IBattleTroopState target, SongsOfConquest.Client.Battle.IClientBattleFacade facade, int count)
        {
            return facade.Troops.GetAllAlliesOf(target.TeamId)
                .Where(t => t.Id != target.Id)
                .OrderBy(t => Math.Max(Math.Abs(t.Position.x - target.Position.x), Math.Abs(t.Position.y - target.Position.y)))
                .Take(count)
                .ToList();
        }
    }

    public interface ICommonBattleFacade
    {
        bool IsBattleActive { get; }
        ICommonBattleTeamFacade Teams { get; }
        ICommonBattleTroopFacade Troops { get; }
        SongsOfConquest.Common.Gamestate.Facade.IBacteriasFacade Bacterias { get; }
    }

    // The battle held in memory: callers add the two teams and their troops, then the turn passes from troop to troop.
    public class InMemoryBattle : ICommonBattleFacade, SongsOfConquest.Server.Battle.IServerBattleFacade, IClientBattleTeamFacade, IClientBattleTroopFacade
    {
        private readonly List<ITeamState> _teams = new List<ITeamState>();
        private readonly List<BattleTroopState> _troops = new List<BattleTroopState>();
        private int _currentIndex;

        public event Action<OnNewTurnPayload> OnNewTurn;
        public event Action<OnDamagePayload> OnDamage;
        public event Action<IBattleResult> OnBattleResult;

        public bool IsBattleActive { get; set; }
        public int Round { get; private set; }
        public ICommonBattleTeamFacade Teams => this;
        // The bacteria owners of the battle, as set by whoever starts it.
        public SongsOfConquest.Common.Gamestate.Facade.IBacteriasFacade Bacterias { get; set; }
        public ICommonBattleTroopFacade Troops => this;

        public ITeamState AttackingTeam { get; private set; }
        public ITeamState DefendingTeam { get; private set; }
        public IReadOnlyList<ITeamState> AllTeams => _teams;

        ITeamState ICommonBattleTeamFacade.Current => Current?.TeamId is int id ? GetTeam(id) : null;
        IReadOnlyList<ITeamState> ICommonBattleTeamFacade.All => _teams;
        ITeamState ICommonBattleTeamFacade.Get(int teamId) => GetTeam(teamId);

        public IBattleTroopState Current => _troops.Count == 0 ? null : _troops[_currentIndex];
        public IReadOnlyList<IBattleTroopState> All => _troops;

        private readonly Dictionary<int, int> _clientOfTeam = new Dictionary<int, int>();
        private readonly HashSet<int> _localTeams = new HashSet<int>();
        private readonly Dictionary<int, string> _teamNames = new Dictionary<int, string>();

        public bool IsCurrentLocal => Current != null && _localTeams.Contains(Current.TeamId);
        public int LocalTeamIdInControl => IsCurrentLocal ? Current.TeamId : _localTeams.Count > 0 ? _localTeams.First() : -1;
        public bool GetIsLocal(int teamId) => _localTeams.Contains(teamId);
        public int GetClientForTeam(int teamId) => _clientOfTeam.TryGetValue(teamId, out var client) ? client : -1;
        public bool GetContainsClient(int teamId, int clientId) => GetClientForTeam(teamId) == clientId;
        public string GetName(int teamId) => _teamNames.TryGetValue(teamId, out var name) ? name : GetTeam(teamId)?.Name ?? string.Empty;

        public void SetTeamName(int teamId, string name)
        {
            _teamNames[teamId] = name;
        }

        // Records which network client controls a team; teams of the local client count as local.
        public void SetTeamClient(int teamId, int clientId, bool isLocal)
        {
            _clientOfTeam[teamId] = clientId;
            if (isLocal)
            {
                _localTeams.Add(teamId);
            }
            else
            {
                _localTeams.Remove(teamId);
            }
        }

        public void SetTeams(ITeamState attacker, ITeamState defender)
        {
            _teams.Clear();
            AttackingTeam = attacker;
            DefendingTeam = defender;
            _teams.Add(attacker);
            _teams.Add(defender);
        }

        public BattleTroopState AddTroop(int teamId, TroopReference reference, Vector2Int position, int size)
        {
            var troop = new BattleTroopState(_troops.Count, teamId, reference, position, size);
            _troops.Add(troop);
            return troop;
        }

        public void Begin()
        {
            IsBattleActive = true;
            Round = 1;
            _currentIndex = 0;
            RaiseNewTurn();
        }

        public ITeamState GetTeam(int teamId)
        {
            return _teams.FirstOrDefault(t => t != null && t.Id == teamId);
        }

        public IBattleTroopState Get(int troopId)
        {
            return _troops.FirstOrDefault(t => t.Id == troopId);
        }

        public IBattleTroopState GetAtPoint(Vector2Int point)
        {
            return _troops.FirstOrDefault(t => t.GetIsAlive() && t.Position == point);
        }

        public IBattleTroopState GetAtPoint(int teamId, Vector2Int point) => GetAtPoint(point);

        public IEnumerable<IBattleTroopState> GetAliveTroopsForTeam(int teamId)
        {
            return _troops.Where(t => t.TeamId == teamId && t.GetIsAlive());
        }

        public IEnumerable<IBattleTroopState> GetAllAlliesOf(int teamId) => GetAliveTroopsForTeam(teamId);
        public IEnumerable<IBattleTroopState> GetAllEnemiesOf(int teamId) => _troops.Where(t => t.TeamId != teamId && t.GetIsAlive());
        public IEnumerable<IBattleTroopState> GetAllRangedAlliesOf(int teamId) => GetAllAlliesOf(teamId).Where(t => t.GetIsRanged());
        public IEnumerable<IBattleTroopState> GetAllRangedEnemiesOf(int teamId) => GetAllEnemiesOf(teamId).Where(t => t.GetIsRanged());

        public IEnumerable<IBattleTroopState> GetAllWithBacteriaType<TBacteria>(TBacteria bacteriaType)
        {
            return _troops.Where(t => t.GetIsAlive() && t.Bacterias.Contains(bacteriaType));
        }

        public string GetName(int troopId, int size)
        {
            var troop = Get(troopId);
            return troop == null ? string.Empty : $"{size} {troop.Reference}";
        }

        // Moves a troop to a free tile and spends one move.
        public bool Move(int troopId, Vector2Int destination)
        {
            var troop = _troops.FirstOrDefault(t => t.Id == troopId);
            if (troop == null || !troop.GetIsAlive() || GetAtPoint(destination) != null)
            {
                return false;
            }
            troop.Position = destination;
            troop.MovesLeft = Math.Max(0, troop.MovesLeft - 1);
            return true;
        }

        // Removes units from the target: damage divided by the unit health, at least one unit per hit.
        public DamageResult Attack(int attackerId, int targetId, int damage, AttackTrigger trigger, DamageType type)
        {
            _troops.First(t => t.Id == attackerId).AttacksMade++;
            return Damage(attackerId, targetId, damage, trigger, type);
        }

        // Damage from any source (attackerId -1 when no troop dealt it).
        public DamageResult Damage(int attackerId, int targetId, int damage, AttackTrigger trigger, DamageType type)
        {
            var target = _troops.First(t => t.Id == targetId);
            var health = Math.Max(1, target.Stats.MaxHealth.GetValue());
            var kills = Math.Min(target.Stats.Size, Math.Max(1, damage / health));
            target.Stats.Size -= kills;
            var result = new DamageResult { StateId = targetId, Damage = damage, Kills = kills, SizeAfter = target.Stats.Size, AttackTrigger = trigger, Type = type };
            OnDamage?.Invoke(new OnDamagePayload { AttackerId = attackerId, Result = result, TargetIsMapEntity = false });
            CheckForEnd();
            return result;
        }

        // Passes the turn to the next living troop; after the last one a new round starts.
        public void EndTurn()
        {
            if (!IsBattleActive || _troops.Count == 0)
            {
                return;
            }
            for (var step = 0; step < _troops.Count; step++)
            {
                _currentIndex++;
                if (_currentIndex >= _troops.Count)
                {
                    _currentIndex = 0;
                    Round++;
                }
                if (_troops[_currentIndex].GetIsAlive())
                {
                    break;
                }
            }
            RaiseNewTurn();
        }

        private void RaiseNewTurn()
        {
            var troop = _troops.Count == 0 ? null : _troops[_currentIndex];
            if (troop != null)
            {
                troop.MovesLeft = troop.Stats.Movement.GetValue();
            }
            OnNewTurn?.Invoke(new OnNewTurnPayload { NewTroopId = troop?.Id ?? -1, NewTeamId = troop?.TeamId ?? -1, Round = Round });
        }

        private void CheckForEnd()
        {
            if (AttackingTeam == null || DefendingTeam == null)
            {
                return;
            }
            var attackerAlive = GetAliveTroopsForTeam(AttackingTeam.Id).Any();
            var defenderAlive = GetAliveTroopsForTeam(DefendingTeam.Id).Any();
            if (attackerAlive && defenderAlive)
            {
                return;
            }
            IsBattleActive = false;
            var result = new BattleResult();
            result.Statistics.Attacker.TeamId = AttackingTeam.Id;
            result.Statistics.Defender.TeamId = DefendingTeam.Id;
            result.Statistics.Attacker.Outcome = attackerAlive ? BattleOutcome.Win : defenderAlive ? BattleOutcome.Loss : BattleOutcome.Draw;
            result.Statistics.Defender.Outcome = defenderAlive ? BattleOutcome.Win : attackerAlive ? BattleOutcome.Loss : BattleOutcome.Draw;
            OnBattleResult?.Invoke(result);
        }
    }
}

namespace SongsOfConquest.Common.Battle.Facade
{
    public class OnNewTurnPayload
    {
        public int NewTroopId;
        public int NewTeamId;
        public int Round;
    }

    public class OnAttackPayload
    {
        public int AttackerId;
        public int TargetId;
    }

    public class DamageResult
    {
        public int StateId;
        public int Damage;
        public int Kills;
        public int SizeAfter;
        public AttackTrigger AttackTrigger;
        public DamageType Type;
    }

    public class OnDamagePayload
    {
        public int AttackerId;
        public bool TargetIsMapEntity;
        public DamageResult Result;
    }

    public class DamagePayload
    {
        public int DamagedTroopId;
        public BattleOutcome BattleOutcome;
    }

    public class SpellTargetDefinition
    {
        public enum Type
        {
            Ground,
            Troop,
            MapEntity
        }

        public Type TargetType;
        public int Id;
    }

    public class SpellCastResponse
    {
        public SpellTypes Identifier;
        public int Tier;
        public List<Vector2Int> TargetPoints = new List<Vector2Int>();
        public List<SpellTargetDefinition> TargetsAffected = new List<SpellTargetDefinition>();
    }

    public class TroopAbilityTargeting
    {
        public int TroopId;
    }

    public class OnEssenceWalletChangedPayload
    {
        public int CommanderId;
    }

    public interface ICommonBattleTeamFacade
    {
        ITeamState AttackingTeam { get; }
        ITeamState DefendingTeam { get; }
        ITeamState Current { get; }
        IReadOnlyList<ITeamState> All { get; }
        ITeamState Get(int teamId);
    }

    public interface IClientBattleTeamFacade : ICommonBattleTeamFacade
    {
        bool IsCurrentLocal { get; }
        int LocalTeamIdInControl { get; }
        bool GetIsLocal(int teamId);
        int GetClientForTeam(int teamId);
        bool GetContainsClient(int teamId, int clientId);
        string GetName(int teamId);
    }

    public interface ICommonBattleTroopFacade
    {
        IBattleTroopState Current { get; }
        IReadOnlyList<IBattleTroopState> All { get; }
        IBattleTroopState Get(int troopId);
        IBattleTroopState GetAtPoint(Vector2Int point);
        IBattleTroopState GetAtPoint(int teamId, Vector2Int point);
        IEnumerable<IBattleTroopState> GetAliveTroopsForTeam(int teamId);
        IEnumerable<IBattleTroopState> GetAllAlliesOf(int teamId);
        IEnumerable<IBattleTroopState> GetAllEnemiesOf(int teamId);
        IEnumerable<IBattleTroopState> GetAllRangedAlliesOf(int teamId);
        IEnumerable<IBattleTroopState> GetAllRangedEnemiesOf(int teamId);
    }

    public interface IClientBattleTroopFacade : ICommonBattleTroopFacade
    {
        IEnumerable<IBattleTroopState> GetAllWithBacteriaType<TBacteria>(TBacteria bacteriaType);
        string GetName(int troopId, int size);
    }
}

namespace SongsOfConquest.Common.Battle.Debugging
{
    // Saves the troops' positions and sizes to numbered slots (and a quick slot) and puts them back.
    public class BattleStateDebugger
    {
        private const uint QuickSlot = uint.MaxValue;
        private readonly InMemoryBattle _battle;
        private readonly Dictionary<uint, List<(int Id, Vector2Int Position, int Size)>> _slots = new Dictionary<uint, List<(int, Vector2Int, int)>>();

        public BattleStateDebugger(InMemoryBattle battle)
        {
            _battle = battle;
        }

        public void Save(uint slot)
        {
            _slots[slot] = _battle.All.Select(t => (t.Id, t.Position, t.Stats.Size)).ToList();
        }

        public void Load(uint slot)
        {
            if (!_slots.TryGetValue(slot, out var troops))
            {
                Debug.LogWarning($"No battle state saved in slot {slot}");
                return;
            }
            foreach (var (id, position, size) in troops)
            {
                var troop = (BattleTroopState)_battle.Get(id);
                troop.Position = position;
                troop.Stats.Size = size;
            }
        }

        public void Quicksave() => Save(QuickSlot);

        public void Quickload() => Load(QuickSlot);
    }
}

namespace SongsOfConquest.Common.Constants
{
    public static class Battle
    {
        public static readonly Vector2Int DEFAULT_MAP_SIZE = new Vector2Int(12, 10);
    }
}

namespace SongsOfConquest.Common.Battle.Simulation.Troop
{
    // The troops' abilities as the game's content lists them; none are listed here.
    public interface ITroopAbilityManifest
    {
    }

    public class TroopAbilityManifest : ITroopAbilityManifest
    {
    }
}

namespace SongsOfConquest.Common.Battle.Middlelayer.Settings
{
}

namespace SongsOfConquest.Common.Battle.EntityData
{
}

namespace SongsOfConquest.Common.Battle.Data
{
}

namespace SongsOfConquest.Common.Battle.Constants
{
}

namespace SongsOfConquest.Common.Battle.Ability
{
}

namespace SongsOfConquest.Common.Battle.TileEffects
{
}

namespace SongsOfConquest.Client.Battle.Facade
{
    using SongsOfConquest.Common.Battle;

    public interface IClientBattleCommands
    {
        Action<OnNewTurnPayload> OnNewTurn { get; set; }
        Action OnBeginBattle { get; set; }
        Action OnQueueChanged { get; set; }
        Action<OnAttackPayload> OnAttack { get; set; }
        Action<OnDamagePayload> OnDamage { get; set; }
        Action<IBattleResult> OnBattleResult { get; set; }
        Action<SpellCastResponse> OnSpellCasted { get; set; }
        Action<OnEssenceWalletChangedPayload> OnEssenceWalletChanged { get; set; }
        Action<int, TroopAbilityType, Vector2Int?> OnTroopAbilityActivationBegun { get; set; }
        Action<int, TroopAbilityType> OnTroopAbilityActivationCompleted { get; set; }
        void Ready();
        bool CanEndTurn();
        void EndTurn();
        void Move(int troopId, Vector2Int destination);
        void Attack(int troopId, Vector2Int target);
        void TurnOnAiAutoBattler(int teamId);
        void UpdateSpellbookQuickbar(int commanderId, int[] quickbar);
        bool CanAttack(int troopId, Vector2Int target);
        void UseTroopAbility(int troopId, Vector2Int target);
        void CastSpell(ISpellDefinition spell, int tier, List<Vector2Int> targets);
    }

    public interface IClientBattleLevelFacade
    {
        MapType MapType { get; }
        int Width { get; }
        int Height { get; }
        bool IsWalkable(int teamId, Vector2Int point);
        string GetGroundSoundKey(Vector2Int point);
        string GetGroundSpecialEffectKey(Vector2Int point);
        IEnumerable<PathNode> GetPathToFirstMeleeAttackPosition(IBattleTroopState troop, Vector2Int target);
        IEnumerable<IBattleTroopState> AllAttackableEnemiesFromCurrentPosition(IBattleTroopState troop);
        IEnumerable<IMapEntity> AllAttackableMapEntitiesFromCurrentPosition(IBattleTroopState troop);
        bool CanMeleeFromCurrentPosition(IBattleTroopState troop, Vector2Int target);
        bool HasMeleeAttackableEnemiesAtCurrentPosition(IBattleTroopState troop);
        List<IBattleTroopState> AllEnemiesWithinMeleeReach(IBattleTroopState troop, bool includeCurrentPosition = true);
        IEnumerable<IMapEntity> AllMapEntitiesWithinMeleeReach(IBattleTroopState troop);
        PathNode[] PointsInPath(IBattleTroopState troop, Vector2Int from, Vector2Int to, BattlePathType type = BattlePathType.Normal);
        bool IsPointWithinReach(IBattleTroopState troop, Vector2Int from, Vector2Int to, int moves, BattlePathType type = BattlePathType.Normal);
    }

    public interface IClientBattleCommanderFacade
    {
        ICommanderState Current { get; }
        ICommanderState Attacker { get; }
        ICommanderState Defender { get; }
        IDetails GetDetails(int commanderId);
        string GetShortName(int commanderId);
    }

    public interface IClientBattleMapEntityFacade
    {
        IReadOnlyList<IMapEntity> All { get; }
        IMapEntity Get(int mapEntityId);
        IMapEntity GetAt(int teamId, Vector2Int point);
        bool ExistsAt(int teamId, Vector2Int point);
    }
}

namespace SongsOfConquest.Client.Battle
{
    public interface IClientBattleFacade
    {
        bool IsBattleActive { get; set; }
        bool IsQuickBattle { get; }
        GameMode GameMode { get; }
        IClientBattleTeamFacade Teams { get; }
        IClientBattleTroopFacade Troops { get; }
        IClientBattleCommands Commands { get; }
        IClientBattleLevelFacade Level { get; }
        IClientBattleCommanderFacade Commanders { get; }
        IClientBattleMapEntityFacade MapEntities { get; }
        MusicType GetMusic();
    }
}

namespace SongsOfConquest.Client.Battle.Data
{
}

namespace SongsOfConquest.Client.Battle
{
    using SongsOfConquest.Common.Ai;
    using SongsOfConquest.Common.Battle;

    // The client's view of an in-memory battle: commands act on the battle and its events reach the client's listeners.
    public class InMemoryClientBattle : IClientBattleFacade, IClientBattleCommands, IClientBattleLevelFacade, IClientBattleCommanderFacade, IClientBattleMapEntityFacade
    {
        private readonly InMemoryBattle _battle;
        private readonly List<IMapEntity> _mapEntities = new List<IMapEntity>();

        public InMemoryClientBattle(InMemoryBattle battle)
        {
            _battle = battle;
            _battle.OnNewTurn += payload => OnNewTurn?.Invoke(payload);
            _battle.OnDamage += payload => OnDamage?.Invoke(payload);
            _battle.OnBattleResult += result =>
            {
                // The result names the sides' commanders and their teams.
                result.Statistics.Attacker.Commander.Id = Attacker?.Id ?? -1;
                result.Statistics.Defender.Commander.Id = Defender?.Id ?? -1;
                result.Statistics.Attacker.TeamId = Attacker?.TeamId ?? result.Statistics.Attacker.TeamId;
                result.Statistics.Defender.TeamId = Defender?.TeamId ?? result.Statistics.Defender.TeamId;
                OnBattleResult?.Invoke(result);
            };
        }

        public InMemoryBattle Battle => _battle;
        public bool IsBattleActive { get => _battle.IsBattleActive; set => _battle.IsBattleActive = value; }
        public bool IsQuickBattle { get; set; }
        public GameMode GameMode { get; set; } = GameMode.Battle;
        public IClientBattleTeamFacade Teams => _battle;
        public IClientBattleTroopFacade Troops => _battle;
        public IClientBattleCommands Commands => this;
        public IClientBattleLevelFacade Level => this;
        public IClientBattleCommanderFacade Commanders => this;
        public IClientBattleMapEntityFacade MapEntities => this;
        public MusicType Music { get; set; } = MusicType.Default;
        public bool IsReady { get; private set; }

        public MusicType GetMusic() => Music;

        public Action<OnNewTurnPayload> OnNewTurn { get; set; }
        public Action OnBeginBattle { get; set; }
        public Action OnQueueChanged { get; set; }
        public Action<OnAttackPayload> OnAttack { get; set; }
        public Action<OnDamagePayload> OnDamage { get; set; }
        public Action<IBattleResult> OnBattleResult { get; set; }
        public Action<SpellCastResponse> OnSpellCasted { get; set; }
        public Action<OnEssenceWalletChangedPayload> OnEssenceWalletChanged { get; set; }
        public Action<int, TroopAbilityType, Vector2Int?> OnTroopAbilityActivationBegun { get; set; }
        public Action<int, TroopAbilityType> OnTroopAbilityActivationCompleted { get; set; }

        // The local side is ready: the battle begins.
        public void Ready()
        {
            IsReady = true;
            if (!_battle.IsBattleActive)
            {
                _battle.Begin();
            }
            OnBeginBattle?.Invoke();
        }

        public bool CanEndTurn() => _battle.IsBattleActive && _battle.IsCurrentLocal;

        public void EndTurn()
        {
            if (CanEndTurn())
            {
                _battle.EndTurn();
                OnQueueChanged?.Invoke();
            }
        }

        public void Move(int troopId, Vector2Int destination)
        {
            _battle.Move(troopId, destination);
        }

        // Strikes the troop (or else the attackable map entity) on the target tile with the attacker's damage per unit.
        public void Attack(int troopId, Vector2Int target)
        {
            var attacker = _battle.Get(troopId);
            var defender = _battle.GetAtPoint(target);
            if (attacker != null && defender == null && GetAt(attacker.TeamId, target) is IMapEntity entity)
            {
                ((BattleTroopState)attacker).AttacksMade++;
                OnAttack?.Invoke(new OnAttackPayload { AttackerId = troopId, TargetId = entity.Id });
                DamageMapEntity(troopId, entity.Id, attacker.Stats.Damage.GetValue() * attacker.Stats.Size);
                return;
            }
            if (attacker == null || defender == null)
            {
                return;
            }
            OnAttack?.Invoke(new OnAttackPayload { AttackerId = troopId, TargetId = defender.Id });
            var damage = attacker.Stats.Damage.GetValue() * attacker.Stats.Size;
            _battle.Attack(troopId, defender.Id, damage, AttackTrigger.Normal, attacker.GetIsRanged() ? DamageType.Ranged : DamageType.Melee);
        }

        // Wears down an attackable map entity (attackerId -1 when no troop dealt the damage).
        public void DamageMapEntity(int attackerId, int mapEntityId, int damage)
        {
            if (_mapEntities.FirstOrDefault(e => e.Id == mapEntityId)?.GetComponent<IHealthComponent>() is BattleDestructibleComponent health)
            {
                health.Damage(damage);
                var result = new DamageResult { StateId = mapEntityId, Damage = damage, SizeAfter = health.HealthLeft, Type = DamageType.Melee };
                OnDamage?.Invoke(new OnDamagePayload { AttackerId = attackerId, Result = result, TargetIsMapEntity = true });
                // A destroyed entity (a broken gate) leaves the battlefield: its tile is free to walk through and nothing strikes it again.
                if (health.HealthLeft == 0)
                {
                    _mapEntities.RemoveAll(e => e.Id == mapEntityId);
                }
            }
        }

        // Puts essence in a commander's wallet and tells the client the wallet changed.
        public void AddEssence(int commanderId, EssenceType type, int amount)
        {
            var commander = Get(commanderId);
            if (commander == null)
            {
                return;
            }
            commander.EssenceWallet.Add(type, amount);
            OnEssenceWalletChanged?.Invoke(new OnEssenceWalletChangedPayload { CommanderId = commanderId });
        }

        public void TurnOnAiAutoBattler(int teamId)
        {
            var team = _battle.GetTeam(teamId);
            if (team != null)
            {
                team.AiMode = AiMode.Advanced;
            }
        }

        // The casts the current side's commander made, in order.
        public List<SpellCastResponse> CastSpells { get; } = new List<SpellCastResponse>();

        // The current side's commander pays the spell's essence and the troops on the target tiles are the ones affected.
        public void CastSpell(ISpellDefinition spell, int tier, List<Vector2Int> targets)
        {
            var commander = Current;
            if (commander == null || !commander.EssenceWallet.CanAffordToCast(spell))
            {
                return;
            }
            spell.Cost.ForEach(cost => commander.EssenceWallet.Add(cost.Type, -cost.Amount));
            var response = new SpellCastResponse { Identifier = (SpellTypes)spell.Id, Tier = tier, TargetPoints = targets.ToList() };
            response.TargetsAffected.AddRange(targets.Select(_battle.GetAtPoint).Where(x => x != null).Select(x => new SpellTargetDefinition { TargetType = SpellTargetDefinition.Type.Troop, Id = x.Id }));
            CastSpells.Add(response);
            OnEssenceWalletChanged?.Invoke(new OnEssenceWalletChangedPayload { CommanderId = commander.Id });
            OnSpellCasted?.Invoke(response);
            // Its effect reaches each troop affected: the damage of its tier, and its statuses.
            SpellTier effect = spell.Tiers[tier];
            foreach (var troop in targets.Select(_battle.GetAtPoint).OfType<BattleTroopState>().ToList())
            {
                effect.Bacterias.ForEach(x => troop.Bacterias.Add(x.BacteriaType));
                if (effect.Damage > 0)
                {
                    _battle.Damage(-1, troop.Id, effect.Damage, AttackTrigger.Normal, DamageType.Regular);
                }
            }
        }

        public void UpdateSpellbookQuickbar(int commanderId, int[] quickbar)
        {
            var commander = Get(commanderId);
            if (commander != null)
            {
                commander.SpellbookQuickbar = quickbar;
            }
        }

        public MapType MapType { get; set; } = MapType.Adventure;
        public int Width { get; set; } = SongsOfConquest.Common.Constants.Battle.DEFAULT_MAP_SIZE.x;
        public int Height { get; set; } = SongsOfConquest.Common.Constants.Battle.DEFAULT_MAP_SIZE.y;
        public string GroundKey { get; set; } = string.Empty;

        private bool IsInside(Vector2Int point) => point.x >= 0 && point.y >= 0 && point.x < Width && point.y < Height;
        private static bool AreNeighbours(Vector2Int a, Vector2Int b) => Math.Max(Math.Abs(a.x - b.x), Math.Abs(a.y - b.y)) == 1;

        // The defenders (the second team) pass through their own gate.
        public int DefendersGateId { get; set; } = -1;
        public bool IsWalkable(int teamId, Vector2Int point) => IsInside(point) && _battle.GetAtPoint(point) == null && (GetAt(teamId, point) == null || teamId == 1 && GetAt(teamId, point).Id == DefendersGateId);
        public string GetGroundSoundKey(Vector2Int point) => GroundKey;
        public string GetGroundSpecialEffectKey(Vector2Int point) => GroundKey;

        // Steps one tile at a time towards the target and stops next to it.
        public IEnumerable<PathNode> GetPathToFirstMeleeAttackPosition(IBattleTroopState troop, Vector2Int target)
        {
            var point = troop.Position;
            var cost = 0;
            yield return new PathNode(new Unity.Mathematics.int2(point.x, point.y), cost);
            while (Math.Max(Math.Abs(point.x - target.x), Math.Abs(point.y - target.y)) > 1)
            {
                point += new Vector2Int(Math.Sign(target.x - point.x), Math.Sign(target.y - point.y));
                yield return new PathNode(new Unity.Mathematics.int2(point.x, point.y), ++cost);
            }
        }

        public IEnumerable<IBattleTroopState> AllAttackableEnemiesFromCurrentPosition(IBattleTroopState troop)
        {
            return _battle.GetAllEnemiesOf(troop.TeamId).Where(e => troop.GetIsRanged() ? troop.GetCanAttackOtherTroopRanged(e) : AreNeighbours(troop.Position, e.Position));
        }

        public IEnumerable<IMapEntity> AllAttackableMapEntitiesFromCurrentPosition(IBattleTroopState troop)
        {
            return _mapEntities.Where(e => e.GetComponent<IBattleAttackableComponent>() != null && AreNeighbours(troop.Position, e.Position));
        }

        public bool CanMeleeFromCurrentPosition(IBattleTroopState troop, Vector2Int target) => troop.GetCanAttackMelee() && AreNeighbours(troop.Position, target);
        public bool HasMeleeAttackableEnemiesAtCurrentPosition(IBattleTroopState troop) => _battle.GetAllEnemiesOf(troop.TeamId).Any(e => AreNeighbours(troop.Position, e.Position));

        // Enemies the troop can reach and strike in melee with its moves left (or from where it stands only).
        public List<IBattleTroopState> AllEnemiesWithinMeleeReach(IBattleTroopState troop, bool includeCurrentPosition = true)
        {
            return troop == null ? new List<IBattleTroopState>() : _battle.GetAllEnemiesOf(troop.TeamId)
                .Where(e => (includeCurrentPosition && AreNeighbours(troop.Position, e.Position)) || GetPathToFirstMeleeAttackPosition(troop, e.Position).Last().travelCost <= troop.MovesLeft).ToList();
        }

        public IEnumerable<IMapEntity> AllMapEntitiesWithinMeleeReach(IBattleTroopState troop)
        {
            return troop == null ? Enumerable.Empty<IMapEntity>() : _mapEntities.Where(e => e.GetComponent<IBattleAttackableComponent>() != null && GetPathToFirstMeleeAttackPosition(troop, e.Position).Last().travelCost <= troop.MovesLeft);
        }

        // A straight step-by-step path to the tile, one cost per step; null when the tile is not walkable.
        public PathNode[] PointsInPath(IBattleTroopState troop, Vector2Int from, Vector2Int to, BattlePathType type = BattlePathType.Normal)
        {
            if (troop == null || !IsWalkable(troop.TeamId, to))
            {
                return null;
            }
            var path = new List<PathNode> { new PathNode(new Unity.Mathematics.int2(from.x, from.y), 0) };
            for (var point = from; point != to;)
            {
                point += new Vector2Int(Math.Sign(to.x - point.x), Math.Sign(to.y - point.y));
                path.Add(new PathNode(new Unity.Mathematics.int2(point.x, point.y), path.Count));
            }
            return path.ToArray();
        }

        public bool IsPointWithinReach(IBattleTroopState troop, Vector2Int from, Vector2Int to, int moves, BattlePathType type = BattlePathType.Normal)
        {
            return PointsInPath(troop, from, to, type).IsReachable(moves);
        }

        public bool CanAttack(int troopId, Vector2Int target)
        {
            var attacker = _battle.Get(troopId);
            var defender = _battle.GetAtPoint(target);
            if (attacker != null && defender == null)
            {
                return AllAttackableMapEntitiesFromCurrentPosition(attacker).Any(e => e.Position == target);
            }
            return attacker != null && defender != null && (CanMeleeFromCurrentPosition(attacker, target) && attacker.GetCanAttackOtherTroopMelee(defender)
                || attacker.GetCanAttackOtherTroopRanged(defender) && BattleCalculator.GetIsWithinRange(attacker, target, DamageType.Ranged, this));
        }

        // The troop's ability begins and completes at once on the target.
        public void UseTroopAbility(int troopId, Vector2Int target)
        {
            OnTroopAbilityActivationBegun?.Invoke(troopId, default, target);
            OnTroopAbilityActivationCompleted?.Invoke(troopId, default);
        }

        public ICommanderState Attacker { get; set; }
        public ICommanderState Defender { get; set; }

        public ICommanderState Current
        {
            get
            {
                var team = ((ICommonBattleTeamFacade)_battle).Current;
                return team == null ? null : Attacker?.TeamId == team.Id ? Attacker : Defender?.TeamId == team.Id ? Defender : null;
            }
        }

        private ICommanderState Get(int commanderId) => Attacker?.Id == commanderId ? Attacker : Defender?.Id == commanderId ? Defender : null;

        public IDetails GetDetails(int commanderId) => new PlainTextDetails { Text = GetShortName(commanderId) };
        public string GetShortName(int commanderId) => Get(commanderId)?.Reference?.Name ?? string.Empty;

        public int NextMapEntityId => _mapEntities.Count == 0 ? 1 : _mapEntities.Max(e => e.Id) + 1;

        public void AddMapEntity(IMapEntity entity)
        {
            _mapEntities.Add(entity);
        }

        IReadOnlyList<IMapEntity> IClientBattleMapEntityFacade.All => _mapEntities;
        IMapEntity IClientBattleMapEntityFacade.Get(int mapEntityId) => _mapEntities.FirstOrDefault(e => e.Id == mapEntityId);
        public IMapEntity GetAt(int teamId, Vector2Int point) => _mapEntities.FirstOrDefault(e => e.Position == point);
        public bool ExistsAt(int teamId, Vector2Int point) => GetAt(teamId, point) != null;
    }
}
