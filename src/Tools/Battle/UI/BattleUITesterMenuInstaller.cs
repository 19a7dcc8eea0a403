/*
 * Zenject installer whose binding step registers nothing; it picks random spells from an injected
 * spell lookup.
 */
using SongsOfConquest.Common.Spells;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Tools.Battle.UI
{
    public class BattleUITesterMenuInstaller : MonoInstaller<BattleUITesterMenuInstaller>
    {
        [Inject] private ISpellsLookup _spellsLookup;

        public override void InstallBindings()
        {
        }

        private ISpellDefinition GetRandomSpell()
        {
            var list = _spellsLookup.GetAllSpellDefinitions();
            // Integer Random.Range excludes the maximum, so 5 spells give an index from 0 to 4.
            return list[Random.Range(0, list.Count)];
        }
    }
}
