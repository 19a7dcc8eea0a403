/*
 * A UI button that loads a troop through the given troop lookup.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
    public interface ITroopPickerButton : IUIButton
    {
        void LoadTroop(ITroopLookup troopLookup, TroopReference reference);
    }
}
