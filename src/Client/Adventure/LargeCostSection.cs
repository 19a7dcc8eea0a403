/*
 * Shows a cost as up to six resource rows, one per resource type. ShowCost maps each cost entry to
 * its row and amount text, shows the row only for a positive amount, and colours the amount by
 * affordability. Reset hides all six rows. ShowCost changes only the rows whose types appear in
 * the cost, so other rows keep their earlier state unless Reset is called.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
	public class LargeCostSection : MonoBehaviour
	{
		[SerializeField] private UITransform _goldCostEntry;
		[SerializeField] private UITransform _stoneCostEntry;
		[SerializeField] private UITransform _woodCostEntry;
		[SerializeField] private UITransform _glimmerWeaveCostEntry;
		[SerializeField] private UITransform _ancientAmberCostEntry;
		[SerializeField] private UITransform _celestialOreCostEntry;
		[SerializeField] private UITextMesh _goldAmountText;
		[SerializeField] private UITextMesh _stoneAmountText;
		[SerializeField] private UITextMesh _woodAmountText;
		[SerializeField] private UITextMesh _glimmerWeaveAmountText;
		[SerializeField] private UITextMesh _ancientAmberAmountText;
		[SerializeField] private UITextMesh _celestialOreAmountText;
		
		[Inject] private ILocalizationHandler _localization;
		
		public void ShowCost(Cost cost, ITeamResourcesState resourcesState)
		{
			// Each type writes to its own fixed row, so the sorted order of entries does not
			// change the layout.
			foreach (Cost.CostEntry costEntry in cost.SortedCostEntries)
			{
				Cost.CostEntry c = costEntry;
				UITransform costEntryTransform = null;
				UITextMesh amountText = null;

				// Each resource type selects its own row and text field; the six cases match the
				// six serialized pairs.
				switch (c.Type)
				{
					case ResourceType.Gold:
						costEntryTransform = _goldCostEntry;
						amountText = _goldAmountText;
						break;
					case ResourceType.Wood:
						costEntryTransform = _woodCostEntry;
						amountText = _woodAmountText;
						break;
					case ResourceType.Stone:
						costEntryTransform = _stoneCostEntry;
						amountText = _stoneAmountText;
						break;
					case ResourceType.AncientAmber:
						costEntryTransform = _ancientAmberCostEntry;
						amountText = _ancientAmberAmountText;
						break;
					case ResourceType.GlimmerWeave:
						costEntryTransform = _glimmerWeaveCostEntry;
						amountText = _glimmerWeaveAmountText;
						break;
					case ResourceType.CelestialOre:
						costEntryTransform = _celestialOreCostEntry;
						amountText = _celestialOreAmountText;
						break;
				}

				// A zero amount hides the row, e.g. a cost listing 0 wood leaves the wood row
				// inactive.
				costEntryTransform.Active = c.Amount > 0;
				// Without a resources state, every amount counts as affordable and shows white.
				// Otherwise the text turns red whenever CanAffordResource returns false for that
				// type and amount.
				bool enoughResources = resourcesState?.CanAffordResource(c.Type, c.Amount) ?? true;
				amountText.FontColor = enoughResources ? FontColor.white : FontColor.red;
				string loc = _localization.GetPluralText("Common/Resource/" + c.Type, c.Amount);
				// Only the raw number is shown, with no resource name, e.g. 150 gold shows as
				// "150".
				amountText.Text = $"{c.Amount}";
			}
		}

		public void Reset()
		{
			// Hides the rows only; amount texts and colours keep their last values until the next
			// ShowCost.
			_goldCostEntry.Active = false;
			_stoneCostEntry.Active = false;
			_woodCostEntry.Active = false;
			_glimmerWeaveCostEntry.Active = false;
			_ancientAmberCostEntry.Active = false;
			_celestialOreCostEntry.Active = false;
		}
	}
}
