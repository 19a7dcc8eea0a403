/*
 * Asset holding a list of battle-only army definitions, which can be created from the editor's
 * Create asset menu.
 */
using System.Collections.Generic;
using SongsOfConquest.Common.BattleOnly;
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    [CreateAssetMenu(fileName = "DeveloperArmies", menuName = "Fennelia/Settings/DeveloperArmies")]
    public class DeveloperArmies : ScriptableObject
    {
        public List<BattleOnlyArmyDefinition> Entries;
    }
}
