// Stand-in for the platform layer's remaining namespaces: the client imports them, but uses nothing from them.
namespace Bitwave.Core
{
    internal static class NamespaceMarker
    {
    }
}

namespace Bitwave.Platform.Steam
{
    internal static class NamespaceMarker
    {
    }
}

namespace Bitwave.RecordSupport
{
    internal static class NamespaceMarker
    {
    }
}
