/*
 * Army selector values that Unity serializes and shows in the inspector, plus a helper that
 * assigns slots to sides.
 */
namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
    [System.Serializable]
    public class ArmySelectorSettings
    {
        public int TreasuryAmount = 25000;
        public int SlotUnlockCost = 300;
        public float MercenaryCostMultiplier = 1.5f;

        /// <summary>
        /// Slots 0 to 4 give -1 and slot 5 upward gives 1. For example, slot 4 gives -1 and slot 5
        /// gives 1.
        /// </summary>
        public static int GetSlotSide(int slot)
        {
            return slot > 4 ? 1 : -1;
        }
    }
}
