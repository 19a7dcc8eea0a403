/*
 * Builds one comma-separated line that names each essence the army's non-empty troops bring, with
 * its summed amount.
 */
using System.Linq;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.BattleOnly;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.BattleOnly
{
    /// <summary>
    /// Lists the essences that the army's troops bring, summed by essence.
    /// </summary>
    public class BattleOnlyEssenceContainer : MonoBehaviour
    {
        [SerializeField] private UITextMesh _essenceText;

        [Inject] private IFactionLookup _factionLookup;
        [Inject] private ILocalizationHandler _localizationHandler;

        public void Setup(BattleOnlyArmyDefinition armyDefinition)
        {
            // Troops of size 0 are skipped. The pairs are grouped by essence key, and each name is
            // looked up under "Essences/". Example: two troops giving 2 and 3 of the same essence
            // show as one entry with 5.
            var essences = armyDefinition.Troops
                .Where(x => x.Size > 0)
                .SelectMany(x => _factionLookup.GetEssencesForTroops(x))
                .GroupBy(x => x.Item1)
                .Select(x => $"{_localizationHandler.GetText("Essences/" + x.Key)} {x.Sum(e => e.Item2)}");
            _essenceText.Text = string.Join(", ", essences);
        }
    }
}
