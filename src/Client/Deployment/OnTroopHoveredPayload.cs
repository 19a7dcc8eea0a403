/*
 * Carries a hovered troop's state and whether its details are hidden.
 */
using SongsOfConquest.Common.Gamestate;

namespace SongsOfConquest.Client.Deployment
{
    public struct OnTroopHoveredPayload
    {
        public ICommonTroopState Troop;
        public bool DetailsAreHidden;
    }
}
