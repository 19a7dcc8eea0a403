/*
 * Tracks how much of the army budget is left after the troops picked in the troop entries.
 * RecalculateTotalCost adds up every entry's costs by resource type and writes what is left to the
 * two labels. GetAmountLeft and CanAffordTroopSize read those totals, so they reflect the entries
 * only as of the last recalculation.
 */
using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Economy;
using UnityEngine;

namespace SongsOfConquest.Client.BattleOnly
{
    /// <summary>
    /// The army's budget: gold and one exotic resource, less what the troop entries cost.
    /// </summary>
    public class ArmyCreatorResourceHandler : MonoBehaviour
    {
        [SerializeField] private ArmyCreatorTroopEntry[] _troopEntries;
        [SerializeField] private int _goldBudget = 25000;
        /// <summary>
        /// Every non-gold resource type measures against this one budget on its own.
        /// </summary>
        [SerializeField] private int _exoticBudget = 20;
        [SerializeField] private UITextMesh _goldLeftText;
        [SerializeField] private UITextMesh _exoticLeftText;

        private readonly Dictionary<ResourceType, int> _spent = new Dictionary<ResourceType, int>();

        public int GetAmountLeft(ResourceType type)
        {
            _spent.TryGetValue(type, out int spent);
            // A type with no recorded spending counts as zero spent. The result goes negative when
            // the entries cost more than the budget.
            return (type == ResourceType.Gold ? _goldBudget : _exoticBudget) - spent;
        }

        /// <summary>
        /// How many more troops at this cost the budget left allows, at most maxTroopSize.
        /// </summary>
        public int CanAffordTroopSize(ResourceType type, int maxTroopSize, int cost)
        {
            // Free troops are always allowed at full size, and the check also avoids dividing by
            // zero.
            if (cost <= 0)
            {
                return maxTroopSize;
            }

            // Integer division rounds down. With 1000 gold left and a cost of 150, 6 more fit,
            // which is then capped at maxTroopSize; a negative amount left gives 0.
            return Mathf.Clamp(GetAmountLeft(type) / cost, 0, maxTroopSize);
        }

        public void RecalculateTotalCost()
        {
            // Totals are rebuilt from scratch each time, so removed entries stop counting.
            _spent.Clear();
            foreach (var entry in _troopEntries)
            {
                foreach (var cost in entry.GetCosts())
                {
                    _spent.TryGetValue(cost.Type, out int spent);
                    _spent[cost.Type] = spent + cost.Amount;
                }
            }

            _goldLeftText.Text = GetAmountLeft(ResourceType.Gold).ToString();
            // Shows the smallest amount left among the non-gold types that have been spent. When
            // none have been spent, the full exotic budget is shown.
            _exoticLeftText.Text = _spent.Keys.Where(x => x != ResourceType.Gold).Select(GetAmountLeft).DefaultIfEmpty(_exoticBudget).Min().ToString();
        }
    }
}
