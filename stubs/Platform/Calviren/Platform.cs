// Stand-in for the platform manager and connectivity: one local offline user, and no network connection.
using System;
using System.Collections.Generic;
using SongsOfConquest.SocialPlatforms;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Calviren.Platform
{
    // The same platform manager as Bitwave.Platform's, seen from the other half of the client.
    public interface IPlatformManager : Bitwave.Platform.IPlatformManager
    {
    }

    public class OfflinePlatformManager : IPlatformManager
    {
        private readonly PlatformInformation _platformInformation;

        public OfflinePlatformManager(PlatformInformation platformInformation)
        {
            _platformInformation = platformInformation;
        }

        public string PlatformName => _platformInformation.Platform.ToString();

        public Bitwave.Platform.ILocalUser PrimaryUser => Bitwave.Platform.OfflineLocalUser.Primary;

        // The local user's name never changes, so no user event is raised.
        public event Action<Bitwave.Platform.LocalUserID, Bitwave.Platform.UserEventType> OnUserEvent
        {
            add { }
            remove { }
        }

        // The engine stand-in has no input devices, so no gamepad is associated with any user.
        public void GetAssociatedGamepads(NativeUserID nativeID, List<Gamepad> results)
        {
            results.Clear();
        }
    }

    public enum NetworkConnectivityStatus
    {
        Unavailable,
        Available
    }

    public interface IConnectivityManager
    {
        NetworkConnectivityStatus Status { get; }
    }

    // Nothing reaches the network: the connection counts as available only while the network stand-in is connected online or in an online game.
    public class ConnectivityManager : IConnectivityManager
    {
        private readonly Fennelia.Networking.ILavaNetManager _network;

        public ConnectivityManager([Zenject.InjectOptional] Fennelia.Networking.ILavaNetManager network)
        {
            _network = network;
        }

        private NetworkConnectivityStatus? _reported;

        // A status the platform reports stands; until then the status follows the network stand-in.
        public NetworkConnectivityStatus Status
        {
            get => _reported ?? (_network != null && (_network.isConnected || _network.currentGame?.isOnline == true) ? NetworkConnectivityStatus.Available : NetworkConnectivityStatus.Unavailable);
            set => _reported = value;
        }
    }
}

namespace Calviren.Platform.Steam
{
    // The platform manager of Steam builds; Steam is never reached here, so it never initializes.
    public class SteamManager : OfflinePlatformManager
    {
        public SteamManager(PlatformInformation platformInformation) : base(platformInformation)
        {
        }

        public bool Initialized => false;

        public void ActivateGameOverlayToWebPage(string url)
        {
            Debug.LogWarning("The Steam overlay is not available; not opening " + url);
        }
    }
}

namespace Calviren.Core
{
    internal static class NamespaceMarker
    {
    }
}
