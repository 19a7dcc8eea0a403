using Fennelia.Utilities;
using SongsOfConquest.Common.Details;
using SongsOfConquest.Common.Economy;
using SongsOfConquest.Common.Gamestate;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    // Hands out the menu icons. The building-state icons have no entry in the icon manifest, so by
    // default they are answered with no sprite.
    public interface IMenuIconFactory
    {
        Async<Sprite> GetResourceIcon(ResourceType type, bool largeIcon = false);
        Async<Sprite> GetInputIcon(InputType type);
        Async<Sprite> GetSmallEssenceIcon(EssenceType type);
        Sprite GetTroopIcon();

        Sprite GetUpgradeIcon() => null;
        Sprite GetDefenceIcon() => null;
        Sprite GetBuildingInProgressIcon() => null;
        Sprite GetPillageIcon() => null;
    }
}
