/*
 * One object shares settable delegates between the HUD parts and the battle controller: one side
 * assigns or adds handlers, the other invokes them. These are plain Action properties, not events,
 * so assigning with = replaces every earlier handler, while += adds one.
 */
using System;
using SongsOfConquest.Common.Battle;
using SongsOfConquest.Common.Battle.Facade;
using SongsOfConquest.Common.Spells;

namespace SongsOfConquest.Client.Battle
{
    // The battle HUD's signals between the HUD parts and the human battle controller.
    public interface IBattleHudSignals
    {
        Action OnSpellbookOpen { get; set; }
        Action OnSpellbookClosed { get; set; }
        Action<ISpellDefinition> OnBeginCast { get; set; }
        Action OnSpellbookCancelCast { get; set; }
        Action OnControllerCancelCast { get; set; }
        Action<ISpellDefinition, string> OnRequestTargetInstruction { get; set; }
        Action<TroopAbilityTargeting> OnBeginAbilityTargeting { get; set; }
        Action<bool> OnEndAbilityTargeting { get; set; }
        Action<IBattleTroopState> OnBeginHoverSpellTarget { get; set; }
        Action OnEndHoverSpellTarget { get; set; }
        Action<IBattleTroopState> OnSetSpellTarget { get; set; }
        Action OnClearSpellTargets { get; set; }
    }

    /// <summary>
    /// Auto-properties with no logic. Every delegate stays null until something assigns it.
    /// </summary>
    public class BattleHudSignals : IBattleHudSignals
    {
        public Action OnSpellbookOpen { get; set; }
        public Action OnSpellbookClosed { get; set; }
        public Action<ISpellDefinition> OnBeginCast { get; set; }
        public Action OnSpellbookCancelCast { get; set; }
        public Action OnControllerCancelCast { get; set; }
        public Action<ISpellDefinition, string> OnRequestTargetInstruction { get; set; }
        public Action<TroopAbilityTargeting> OnBeginAbilityTargeting { get; set; }
        public Action<bool> OnEndAbilityTargeting { get; set; }
        public Action<IBattleTroopState> OnBeginHoverSpellTarget { get; set; }
        public Action OnEndHoverSpellTarget { get; set; }
        public Action<IBattleTroopState> OnSetSpellTarget { get; set; }
        public Action OnClearSpellTargets { get; set; }
    }
}
