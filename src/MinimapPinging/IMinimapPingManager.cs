/*
 * Sends minimap pings at x,y coordinates and exposes received pings through a settable
 * OnPingReceived callback.
 */
namespace SongsOfConquest.MinimapPinging
{
    using System;

    public interface IMinimapPingManager
    {
        Action<MinimapPingUpdate> OnPingReceived { get; set; }
        void Ping(int x, int y);
    }
}
