/*
 * Turns battle events into localized, team-colored battle log lines. Initialize subscribes to the
 * battle facade's spell-cast and damage events. Each handler resolves the event against the
 * current troop, team and commander state and builds a sentence from a localization key plus
 * colored names. AddLog then sends that sentence to the game log and appends it to a static text
 * buffer for bug reports. Dispose removes the same two handlers, and both Initialize and Dispose
 * empty that buffer, so it holds only lines written between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using SongsOfConquest.Client.Battle.Facade;
using SongsOfConquest.Client.Logging;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Bacterias;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Spells;
using UnityEngine;
using ILogger = SongsOfConquest.Client.Logging.IGameLog;

namespace SongsOfConquest.Client.Battle
{
    /// <summary>
    /// Event subscriptions exist only between Initialize and Dispose. Calling Initialize twice
    /// without Dispose would attach each handler twice, so every event would be logged twice.
    /// </summary>
    internal class BattleLogCollector : IInitializable, IDisposable
    {
        private ILogger _log;
        private IClientBattleFacade _battleFacade;
        private ILocalizationHandler _localizationHandler;
        private ISpellsLookup _spellsLookup;

        [Zenject.Inject] public BattleLogCollector(ILogger log, IClientBattleFacade battleFacade, ILocalizationHandler localizationHandler, ISpellsLookup spellsLookup)
        {
            this._log = log ?? throw new ArgumentNullException(nameof(log));
            this._battleFacade = battleFacade ?? throw new ArgumentNullException(nameof(battleFacade));
            this._localizationHandler = localizationHandler ?? throw new ArgumentNullException(nameof(localizationHandler));
            this._spellsLookup = spellsLookup ?? throw new ArgumentNullException(nameof(spellsLookup));
        }
        
        /// <summary>
        /// Static, so one buffer is shared by every instance and is readable without one. It
        /// gathers each line AddLog writes, each ending in a newline.
        /// </summary>
        public static string CompleteBugReporterLog = string.Empty;

        /// <summary>
        /// Zenject sets this field after the constructor runs, so it is not usable inside the
        /// constructor. Every spell-cast line reads team names through it.
        /// </summary>
        [Zenject.Inject]
        private IPlatformNameManager _platformNameManager;
        
        public void Initialize()
        {
            // Clearing both the buffer and the game log's entries before subscribing means a
            // battle starts with an empty log.
            CompleteBugReporterLog = string.Empty;
            _log.ClearEntries();
            _battleFacade.Commands.OnSpellCasted += HandleSpellCast;
            _battleFacade.Commands.OnDamage += HandleDamage;
        }

        public void Dispose()
        {
            CompleteBugReporterLog = string.Empty;
            _battleFacade.Commands.OnSpellCasted -= HandleSpellCast;
            _battleFacade.Commands.OnDamage -= HandleDamage;
        }

        /// <summary>
        /// Chooses a sentence template by the cast tier's target type and fills it with the caster
        /// team's name, the spell name and a target description, then logs it as Important. The
        /// team name and spell name are both colored with the current team's primary color. If a
        /// troop-targeted cast finds no troop at its target points, targetString stays null and
        /// AddLog still receives it.
        /// </summary>
        private void HandleSpellCast(SpellCastResponse spellResponse)
        {
            string currentTeamName = _platformNameManager.GetName(_battleFacade.Teams.Current).Color(_battleFacade.Teams.Current.Colors.Primary);
            
            ISpellDefinition definition = _spellsLookup.GetSpellDefinition(spellResponse.Identifier);
            string spellName = _localizationHandler.GetText(definition.NameKey);
            spellName = spellName.Color(_battleFacade.Teams.Current.Colors.Primary);

            string targetString = null;
            // The target type comes from the tier that was actually cast, so one spell can produce
            // different sentences at different tiers.
            SpellTier tier = definition.GetTier(spellResponse.Tier);

            switch (tier.Target)
            {
                // Is targeting a single troop
                case SpellTargetType.SingleAlly:
                case SpellTargetType.SingleAllyNoCommander:
                case SpellTargetType.SingleEnemy:
                case SpellTargetType.SingleEnemyNoCommander:
                case SpellTargetType.RectangleLineAlliesOrEnemies:
                {
                    // Exactly one target point is treated as a single clicked troop. Zero or
                    // several points take the area branch, where zero points finds no troops and
                    // writes no text.
                    if (spellResponse.TargetPoints.Count == 1)
                    {
                        IBattleTroopState clickedTroop = _battleFacade.Troops.All.FirstOrDefault(x => x.Position == (Vector2Int)spellResponse.TargetPoints[0]);
                        if (clickedTroop != null)
                        {
                            string troopName = _battleFacade.Troops.GetName(clickedTroop.Id, clickedTroop.Stats.Size);

                            ITeamState teamOfClickedTroop = _battleFacade.Teams.Get(clickedTroop.TeamId);
                            
                            troopName = troopName.Color(teamOfClickedTroop.Colors.Primary);
                            targetString = "BattleLog/SpellsCast/Basic/SingleTroop"
                                .Localize(_localizationHandler,
                                    currentTeamName,
                                    spellName,
                                    troopName);
                        }
                    }
                    else
                    {
                        // Cast was aoe-based

                        var troopsAffected = new List<IBattleTroopState>();
                        foreach (var targetPos in spellResponse.TargetPoints)
                        {
                            IBattleTroopState troop = _battleFacade.Troops.All.FirstOrDefault(x => x.Position == targetPos);
                            if (troop != null)
                            {
                                troopsAffected.Add(troop);
                            }
                        }
                    
                        if (troopsAffected.Count > 0)
                        {
                            string abcTroopNames = "";
                            foreach (IBattleTroopState troop in troopsAffected)
                            {
                                if (troop != null)
                                {
                                    string troopName = _battleFacade.Troops.GetName(troop.Id, troop.Stats.Size);
                                    abcTroopNames += troopName + ", ";
                                }
                            }

                            // Every name is followed by a comma and a space, so the last two
                            // characters are cut. For example, Archers and Knights give "Archers,
                            // Knights, ", which becomes "Archers, Knights".
                            if (abcTroopNames.Length >= 3)
                            {
                                abcTroopNames = abcTroopNames.Substring(0, abcTroopNames.Length - 2);
                            }
                            
                            // The whole joined list takes the first affected troop's team color,
                            // even when troops from both teams were hit.
                            ITeamState teamOfClickedTroops = _battleFacade.Teams.Get(troopsAffected[0].TeamId);
                            
                            abcTroopNames = abcTroopNames.Color(teamOfClickedTroops.Colors.Primary);
                            targetString = "BattleLog/SpellsCast/Basic/MultipleTroops"
                                .Localize(_localizationHandler,
                                    currentTeamName,
                                    spellName,
                                    abcTroopNames);   
                        }
                    }
                    break;
                }
                // Is targeting commander (self or aoe)
                case SpellTargetType.SelfCommander:
                case SpellTargetType.AOEAlliesOrEnemiesCommanders:
                case SpellTargetType.AOEEnemiesCommanders:
                case SpellTargetType.FriendlyCommanderInRange:
                case SpellTargetType.SelfCommanderOrFriendlyCommanderInRange:
                {
                    // Names the current side's commander rather than a target read from the
                    // response. The targeted group comes from a key built from the enum name, for
                    // example BattleLog/SpellsCast/Targets/SelfCommander.
                    ICommanderState playerCommanderState = _battleFacade.Commanders.Current; 
                    string playerCommanderName = _battleFacade.Commanders.GetShortName(playerCommanderState.Id);
                    ITeamState teamOfPlayerCommander = _battleFacade.Teams.Get(playerCommanderState.TeamId);
                    
                    playerCommanderName = playerCommanderName.Color(teamOfPlayerCommander.Colors.Primary);
                    string targetsString = "BattleLog/SpellsCast/Targets/" + tier.Target;
                    targetsString = targetsString.Localize(_localizationHandler);
                    
                    targetString = "BattleLog/SpellsCast/Basic/MultipleTroops"
                        .Localize(_localizationHandler,
                            currentTeamName,
                            spellName,
                            targetsString,
                            playerCommanderName);
                    break;
                }
                // Is band targeted spell
                case SpellTargetType.FriendlyBandRange:
                {
                    // The band name is the localized name of the tier's bacteria type; the
                    // response's target points are not read.
                    string bandName = tier.TargetBacteriaType.GetLocalizationNameKey().Localize(_localizationHandler);
                    
                    targetString = "BattleLog/SpellsCast/Basic/WithBacteria"
                        .Localize(_localizationHandler,
                            currentTeamName,
                            spellName,
                            bandName);
                    
                    break;
                }
                // No target type spells
                case SpellTargetType.None:
                case SpellTargetType.MissionSpells:
                {
                    targetString = "BattleLog/SpellsCast/Basic/NoTarget"
                        .Localize(_localizationHandler,
                            currentTeamName,
                            spellName);
                    break;
                }
                case SpellTargetType.EnemyCommander :
                {
                    // Selects the opposing team: if the current team is the attacker, the
                    // defending team is named, otherwise the attacking team is.
                    ITeamState targetTeam = _battleFacade.Teams.AttackingTeam != _battleFacade.Teams.Current ? _battleFacade.Teams.AttackingTeam : _battleFacade.Teams.DefendingTeam;
                    targetString = "BattleLog/SpellsCast/Basic/EnemyCommander"
                        .Localize(_localizationHandler,
                            currentTeamName,
                            spellName,
                            _platformNameManager.GetName(targetTeam).Color(targetTeam.Colors.Primary));
                    break;
                }
                case SpellTargetType.AOE:
                {
                    // Uses the same opposing-team choice as the EnemyCommander case and reuses
                    // that case's sentence key.
                    ITeamState enemyTeam = _battleFacade.Teams.AttackingTeam != _battleFacade.Teams.Current
                        ? _battleFacade.Teams.AttackingTeam
                        : _battleFacade.Teams.DefendingTeam;
                    
                    string enemyCommanderName = _platformNameManager.GetName(enemyTeam);
                    enemyCommanderName = enemyCommanderName.Color(enemyTeam.Colors.Primary);
                    
                    targetString = "BattleLog/SpellsCast/Basic/EnemyCommander"
                        .Localize(_localizationHandler,
                            currentTeamName,
                            spellName,
                            enemyCommanderName);
                    break;
                }
                // Ground targeted (AOE or single tile) spells
                case SpellTargetType.GroundAlly:
                case SpellTargetType.GroundEnemy:
                {
                    // Check if targets were troops underneath
                    bool isTilesOnGround = spellResponse.TargetsAffected.Count(x => x.TargetType == SpellTargetDefinition.Type.Ground) == spellResponse.TargetsAffected.Count;
                    int troopsUnderneath = spellResponse.TargetsAffected.Count(x => x.TargetType == SpellTargetDefinition.Type.Troop);

                    if (isTilesOnGround)
                    {
                        targetString = "BattleLog/SpellsCast/Basic/TilesOnGround".Localize(_localizationHandler,
                            currentTeamName,
                            spellName);
                    }
                    else
                    {
                        // A single troop among the affected targets is named. Any other count only
                        // logs the number, including zero when some targets are neither ground nor
                        // troop.
                        if (troopsUnderneath == 1)
                        {
                            // Single finds exactly one match here, because the count was just
                            // checked to be one.
                            SpellTargetDefinition targetedTroop = spellResponse.TargetsAffected.Single(x => x.TargetType == SpellTargetDefinition.Type.Troop);
                            IBattleTroopState battleTroopState = _battleFacade.Troops.Get(targetedTroop.Id);

                            string troopName = _battleFacade.Troops.GetName(battleTroopState.Id, battleTroopState.Stats.Size);

                            ITeamState targetedTroopTeam = _battleFacade.Teams.Get(battleTroopState.TeamId);
                            
                            troopName = troopName.Color(targetedTroopTeam.Colors.Primary);

                            targetString = "BattleLog/SpellsCast/Basic/TilesOnSingleTroop"
                                .Localize(_localizationHandler,
                                    currentTeamName,
                                    spellName,
                                    troopName);
                        }
                        else
                        {
                            targetString = "BattleLog/SpellsCast/Basic/TilesOnMultipleTroops".Localize(_localizationHandler,
                                currentTeamName,
                                spellName,
                                troopsUnderneath); 
                        }
                    }
                    break;
                }
                default:
                    // Unsupported target types still produce an entry: the warning text goes both
                    // to Unity's console and into the battle log.
                    targetString = "Cannot log with spell target type:" + tier.Target.ToString() + ". It is not supported(yet)";
                    Debug.LogWarning(targetString);
                    
                    break;
            }

            // Spell casts are the only entries logged as Important; damage entries use AddLog's
            // Normal default.
            AddLog(targetString, GameLogType.BattleOnly, GameLogImportance.Important);
        }

        /// <summary>
        /// Routes a damage event by whether its target is a map entity or a troop. Both handlers
        /// treat an attacker id of -1 as damage with no attacking troop.
        /// </summary>
        private void HandleDamage(OnDamagePayload payload)
        {
            if (payload.TargetIsMapEntity)
            {
                HandleMapEntityDamage(payload.AttackerId, payload.Result);
                return;
            }
            
            HandleTroopDamage(payload.AttackerId, payload.Result);
        }
        
        /// <summary>
        /// Looks up the damaged entity by the result's state id and returns without logging if none
        /// is found. The entity name is always white, since no team color is read for it.
        /// </summary>
        private void HandleMapEntityDamage(int attackerId, DamageResult result)
        {
            IMapEntity entity = _battleFacade.MapEntities.Get(result.StateId);
            if (entity == null)
            {
                return;
            }
            
            string targetName = _localizationHandler.GetText(entity.NameKey);
            targetName = targetName.Color(Color.white);
            
            bool hasAttacker = attackerId != -1;
            
            if (hasAttacker)
            {
                var attackerTroop = _battleFacade.Troops.Get(attackerId);
            
                string attackerName = _battleFacade.Troops.GetName(attackerTroop.Id, 999);
            
                var attackerTeam = _battleFacade.Teams.Get(attackerTroop.TeamId);
                
                attackerName = attackerName.Color(attackerTeam.Colors.Primary);
                
                // The verb key depends on the attack trigger and the damage type; see
                // GetAttackVerbLocalizationKey.
                string attackVerb = GetAttackVerbLocalizationKey(result).Localize(_localizationHandler);                
                
                AddLog("BattleLog/MapEntityAttack/Basic"
                    .Localize(_localizationHandler, 
                        attackerName, 
                        attackVerb, 
                        targetName, 
                        result.Damage), 
                    GameLogType.BattleOnly);
            }
            else
            {
                // Without an attacker, the sentence names only the target and the damage dealt.
                AddLog("BattleLog/MapEntityDamage/Generic"
                    .Localize(_localizationHandler, 
                        targetName, 
                        result.Damage), 
                    GameLogType.BattleOnly);
            }
        }
        
        /// <summary>
        /// Builds the troop damage sentence in the same way as the map-entity one and adds
        /// casualties. The target troop is found by the result's state id and colored with its own
        /// team's color.
        /// </summary>
        private void HandleTroopDamage(int attackerId, DamageResult result)
        {
            var clickedTroop = _battleFacade.Troops.Get(result.StateId);
            
            string targetName = _battleFacade.Troops.GetName(clickedTroop.Id, 999);
            
            var targetTroopTeam = _battleFacade.Teams.Get(clickedTroop.TeamId);
                
            targetName = targetName.Color(targetTroopTeam.Colors.Primary);

            // Casualties appear as a number only when something died. Three kills give "3"; zero
            // kills give the localized text of the None key.
            string casualtiesString = result.Kills > 0 ? result.Kills.ToString() : "BattleLog/TroopAttack/None".Localize(_localizationHandler);
            
            bool hasAttacker = attackerId != -1;
            
            if (hasAttacker)
            {
                var attackerTroop = _battleFacade.Troops.Get(attackerId);
            
                string attackerName = _battleFacade.Troops.GetName(attackerTroop.Id, 999);
            
                var attackerTeam = _battleFacade.Teams.Get(attackerTroop.TeamId);
                
                attackerName = attackerName.Color(attackerTeam.Colors.Primary);
                
                string attackVerb = GetAttackVerbLocalizationKey(result).Localize(_localizationHandler);                
                
                AddLog("BattleLog/TroopAttack/Basic"
                    .Localize(_localizationHandler, 
                        attackerName, 
                        attackVerb, 
                        targetName, 
                        result.Damage, 
                        casualtiesString), 
                    GameLogType.BattleOnly);    
            }
            else
            {
                AddLog("BattleLog/TroopDamage/Generic"
                    .Localize(_localizationHandler, 
                        targetName, 
                        result.Damage, 
                        casualtiesString), 
                    GameLogType.BattleOnly);  
            }
        }
        
        /// <summary>
        /// Maps a damage result to a verb key under BattleLog/TroopAttack/Verb/. Triggers other
        /// than Normal ignore the damage type; Retaliation, for example, yields
        /// BattleLog/TroopAttack/Verb/Retaliation. A normal attack that is neither melee nor
        /// ranged, and any trigger not listed, falls through to Default.
        /// </summary>
        private string GetAttackVerbLocalizationKey(DamageResult damageResult)
        {
            const string VERB_KEY = "BattleLog/TroopAttack/Verb/";
            
            switch (damageResult.AttackTrigger)
            {
                case AttackTrigger.Normal:
                {
                    if (damageResult.Type == DamageType.Melee)
                    {
                        return VERB_KEY + "Melee";
                    }
                        
                    if (damageResult.Type == DamageType.Ranged)
                    {
                        return VERB_KEY + "Ranged";
                    }
                    break;
                }
                case AttackTrigger.Retaliation:
                {
                    return VERB_KEY + "Retaliation";
                }
                case AttackTrigger.Overwatch:
                {
                    return VERB_KEY + "Overwatch";
                }
                case AttackTrigger.SpearWall:
                {
                    return VERB_KEY + "Spearwall";
                }
                case AttackTrigger.Opportunity:
                {
                    return VERB_KEY + "Opportunity";
                }
            }
            
            return VERB_KEY + "Default";
        }
        
        /// <summary>
        /// Every log line passes through here. The line is appended with a newline to the static
        /// bug-report buffer, then forwarded to the game log with the given type and importance.
        /// </summary>
        private void AddLog(string logText, GameLogType type, GameLogImportance importance = GameLogImportance.Normal)
        {
            CompleteBugReporterLog += logText + "\n";
            
            _log.AddEntry(logText, type, importance);
        }
    }
}
