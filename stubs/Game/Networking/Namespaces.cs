// Stand-in for the remaining networking namespaces: the lobby sync callback (a joining client tells the host its cross-play realms), and namespaces the client imports without using anything from them.
using System;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Common.Utilities;

namespace Fennelia.Networking.NetworkCallbacks.Adventure
{
    public static class LobbySyncCallbacks
    {
        // Client and server of a game share one process, so the lobby state is already in place: the sync completes at once.
        public static Async SyncLobbyState(this IAOUtils aoUtils, Action<OnProgressPayload> onProgress)
        {
            IGame game = Zenject.ProjectContext.Instance.Container.Resolve<ILavaNetManager>().currentGame;
            if (game != null && !game.isHosting)
            {
                // The offline platform has no cross-play realms.
                game.client.Commands.SendRequest(new global::SongsOfConquest.Common.Lobby.Commands.RequestLobbySettingsOnJoinCommand.Request(new global::SongsOfConquest.SocialPlatforms.CrossplayRealm[0]));
            }
            onProgress?.Invoke(new OnProgressPayload { ProgressPercent = 1f });
            return Async.MakePrecompleted();
        }
    }
}

namespace Fennelia.Networking.Validation
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Network
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Messages
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Multiplayer.Online.Systems
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Networking.Packets
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Client.Networking
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Client.NetworkingImplementations
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Client.Multiplayer.Online.Configuration
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Client.Multiplayer.Online.GameLobby
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Client.Multiplayer.Online.Player
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Client.Multiplayer.Online.Registrants
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Client.Multiplayer.Online.Systems
{
    internal static class NamespaceMarker
    {
    }
}
