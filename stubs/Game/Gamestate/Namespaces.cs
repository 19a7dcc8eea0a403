// Stand-in for the game state's remaining namespaces: the client imports them, but uses nothing from them.
namespace Fennelia.Gamestate
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Bootstrap.Gamestate
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Options.SaveFile
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.State
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Client.Adventure.State
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Gamestate.Faction
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Gamestate.Teams
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Gamestate.Processes
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Gamestate.Online
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Gamestate.MapEntity
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Gamestate.Cards
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Gamestate.Bacteria
{
    internal static class NamespaceMarker
    {
    }
}

namespace SongsOfConquest.Common.Gamestate.TimeBasedCommands
{
    internal static class NamespaceMarker
    {
    }
}
