/*
 * Budget queries for building an army: the amount left, per-slot and per-troop costs, the maximum
 * count per slot, and the total capacity.
 */
using SongsOfConquest.Common;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
    public interface ITreasury
    {
        int GetCurrentAmountLeft();

        int GetCost(int slot);

        int GetUnitCost(TroopReference troopReference);

        int GetMaximumSlotCount(int slot);

        int GetTreasuryCapacity();
    }
}
