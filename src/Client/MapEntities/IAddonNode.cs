/*
 * Declares updating an addon using a check function on Addon, optionally animated.
 */
using SongsOfConquest.Addons;
using System;

namespace SongsOfConquest.Client.MapEntities
{
    public interface IAddonNode
    {
        void UpdateAddon(Func<Addon, bool> checkFunction, bool shouldAnimate);
    }
}
