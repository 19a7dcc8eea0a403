/*
 * Prices the army in ArmyReferenceBuilder against the fixed gold amount in ArmySelectorSettings.
 * Nothing is cached: every query walks all troop slots again. A slot's cost is gold per unit times
 * its size. Side-1 slots also pay a slot fee based on how many side-1 slots are filled.
 */
using SongsOfConquest.Client.Menu.ArmyCreator;
using SongsOfConquest.Client.Menu.ArmyCreator.ArmySelector;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.Gamestate.Unit;
using System;
using UnityEngine;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
	public class Treasury : ITreasury
	{
		private ArmySelectorSettings _settings;
		private ArmyReferenceBuilder _armyReferenceBuilder;
		private IFactionLookup _factionLookup;

		public Treasury(
			ArmySelectorSettings settings,
			ArmyReferenceBuilder armyReferenceBuilder,
			IFactionLookup factionLookup
			)
		{
			_settings = settings ?? throw new ArgumentNullException(nameof(settings));
			_armyReferenceBuilder = armyReferenceBuilder ?? throw new ArgumentNullException(nameof(armyReferenceBuilder));
			_factionLookup = factionLookup ?? throw new ArgumentNullException(nameof(factionLookup));
		}

		public int GetCurrentAmountLeft()
		{
			// Can be negative when the army costs more than TreasuryAmount.
			var amountSpent = GetTotalCost();
			return _settings.TreasuryAmount - amountSpent;
		}

		public int GetCost(int slot)
		{
			var troop = _armyReferenceBuilder.GetTroop(slot);
			
			// An empty slot costs nothing, including no slot fee.
			if (troop.Size <= 0)
			{
				return 0;
			}

			var side = ArmySelectorSettings.GetSlotSide(slot);
			var cost = (GetUnitCost(troop) * troop.Size);

			// A unit with no gold cost on side 1 pays only the next unlock fee. With
			// SlotUnlockCost 100 and two side-1 slots filled, this slot included, that fee is 100
			// * (2 + 1) = 300.
			if (cost <= 0)
			{
				return side == 1 ? GetCurrentSlotUnlockCost() : 0;
			}

			// A paid unit on side 1 pays the average of the unlock fees. The filled slot itself is
			// counted, so the count is at least 1 here.
			return cost + (side == 1 ? GetAverageSlotCost() : 0);
		}

		public int GetUnitCost(TroopReference troopReference)
		{
			var unit = _factionLookup.GetUnit(troopReference);
			// Units from a faction other than the army's own are charged as mercenaries.
			var isSameFaction = troopReference.FactionIndex == _armyReferenceBuilder.GetFaction();
			// The multiplier is applied to the gold cost first, and the product is then rounded.
			return Mathf.RoundToInt(unit.Cost.GetAmount(Common.Economy.ResourceType.Gold) * (isSameFaction ? 1 : _settings.MercenaryCostMultiplier));
		}

		private int GetTotalCost()
		{
			var amountSpent = 0;
			for (int i = 0; i < _armyReferenceBuilder.TroopCount; i++)
			{
				amountSpent += GetCost(i);
			}

			return amountSpent;
		}

		private int GetUnlockedSlotsCount()
		{
			var unlockedSlotsCount = 0;
			// Counts only side-1 slots that hold at least one unit.
			for (int i = 0; i < _armyReferenceBuilder.TroopCount; i++)
			{
				unlockedSlotsCount += (ArmySelectorSettings.GetSlotSide(i) == 1 && _armyReferenceBuilder.GetTroop(i).Size > 0) ? 1 : 0;
			}
			return unlockedSlotsCount;
		}

		private int GetCurrentSlotUnlockCost()
		{
			var unlockedSlotsCount = GetUnlockedSlotsCount();
			return _settings.SlotUnlockCost * (unlockedSlotsCount + 1);
		}

		private int GetAverageSlotCost()
		{
			var unlockedSlotsCount = GetUnlockedSlotsCount();
			var total = 0;
			for (int j = 0; j < unlockedSlotsCount; j++)
			{
				// The fees rise with order: 1x, 2x, 3x SlotUnlockCost.
				total += _settings.SlotUnlockCost * (j + 1);
			}
			// With SlotUnlockCost 100 and 3 filled slots: (100 + 200 + 300) / 3 = 200. Both
			// operands are ints, so the division happens in integers before RoundToInt.
			return Mathf.RoundToInt(total / unlockedSlotsCount);
		}

		public int GetMaximumSlotCount(int slot)
		{
			var troop = _armyReferenceBuilder.GetTroop(slot);

			var unitCost = GetUnitCost(troop);
			if (unitCost == 0)
			{
				// A unit that costs no gold is not limited by the treasury.
				return int.MaxValue;
			}
			var totalCost = GetTotalCost();
			// Removes only this troop's unit cost. A side-1 slot fee counted in the total stays in
			// extraCost.
			var extraCost = totalCost - unitCost * troop.Size;
			var availableSpace = _settings.TreasuryAmount - extraCost;

			// For example, a treasury of 1000 with 400 spent elsewhere and a unit cost of 50
			// allows (1000 - 400) / 50 = 12 units.
			return Mathf.FloorToInt(availableSpace / unitCost);
		}

		public int GetTreasuryCapacity()
		{
			return _settings.TreasuryAmount;
		}
	}
}
