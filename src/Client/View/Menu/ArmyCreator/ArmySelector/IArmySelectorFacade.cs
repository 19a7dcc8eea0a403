/*
 * A poolable army selector menu that switches between attacker, defender and online layouts. It
 * also reports the total treasury capacity and whether the army is affordable.
 */
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
    public interface IArmySelectorFacade : IMenu, IPoolable
    {
        int TotalTreasuryCapacity { get; }
        void UpdateLayout(ArmySelectorLayout layout);
        bool CanAffordArmy();
    }

    public enum ArmySelectorLayout
    {
        Attacker,
        Defender,
        Online
    }
}
