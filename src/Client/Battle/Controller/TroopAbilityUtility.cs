using System.Collections.Generic;
using SongsOfConquest.Common.Battle;
using UnityEngine;

namespace SongsOfConquest.Client.Battle.Controller
{
    // What the client needs of a troop's ability: the sound it makes when used.
    public interface ITroopAbilityDefinition
    {
        string SoundKey { get; }
    }

    public class TroopAbilityDefinition : ITroopAbilityDefinition
    {
        public TroopAbilityDefinition(string soundKey)
        {
            SoundKey = soundKey;
        }

        public string SoundKey { get; }
    }

    // The ability definition of each battle troop that has one.
    public interface ITroopAbilityUtility
    {
        ITroopAbilityDefinition GetAbilityDefinition(int troopId);
        bool IsValidTargetForAbility(IBattleTroopState troop, Vector2Int target);
    }

    // Troops are given their ability when the battle is set up; a troop without one has none.
    public class TroopAbilityUtility : ITroopAbilityUtility
    {
        private readonly Dictionary<int, ITroopAbilityDefinition> _abilities = new Dictionary<int, ITroopAbilityDefinition>();

        public void SetAbility(int troopId, ITroopAbilityDefinition definition)
        {
            _abilities[troopId] = definition;
        }

        public ITroopAbilityDefinition GetAbilityDefinition(int troopId)
        {
            return _abilities.TryGetValue(troopId, out ITroopAbilityDefinition definition) ? definition : null;
        }

        // A troop with an ability may aim it at any other tile.
        public bool IsValidTargetForAbility(IBattleTroopState troop, Vector2Int target)
        {
            return troop != null && _abilities.ContainsKey(troop.Id) && troop.Position != target;
        }
    }
}
