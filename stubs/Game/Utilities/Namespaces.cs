// Stand-in for the game toolkit's remaining namespaces: the client imports them, but uses nothing from them.
namespace Fennelia.Utilities.Collections
{
    internal static class NamespaceMarker
    {
    }
}

namespace Fennelia.Utilities.JobUtils
{
    internal static class NamespaceMarker
    {
    }
}

namespace Fennelia.Utilities.Logging
{
    internal static class NamespaceMarker
    {
    }
}

namespace Fennelia.Utilities.Platform.General.Specialized
{
    internal static class NamespaceMarker
    {
    }
}

namespace Fennelia.Utilities.Platform.General.Unity.Toggle
{
    internal static class NamespaceMarker
    {
    }
}

namespace Fennelia.Utilities.Pool
{
    internal static class NamespaceMarker
    {
    }
}

namespace Fennelia.Utilities.UI
{
    internal static class NamespaceMarker
    {
    }
}

namespace Fennelia.Utilities.Unity.Extensions
{
    internal static class NamespaceMarker
    {
    }
}
