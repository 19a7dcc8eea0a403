// Client namespaces that the client files import; nothing of theirs is used yet.
namespace SongsOfConquest.Basic
{
}

namespace SongsOfConquest.Client.Basic
{
}

namespace SongsOfConquest.Client.Character
{
}

namespace SongsOfConquest.Client.Command
{
}

namespace SongsOfConquest.Client.Commands
{
}

namespace SongsOfConquest.Client.CommonMenu
{
}

namespace SongsOfConquest.Client.Configuration
{
}

namespace SongsOfConquest.Client.Economy
{
}

namespace SongsOfConquest.Client.Extensions
{
}

namespace SongsOfConquest.Client.GameLocation
{
}

namespace SongsOfConquest.Client.Interface
{
}

namespace SongsOfConquest.Client.Map
{
}

namespace SongsOfConquest.Client.Map.Services.Adventure
{
}

namespace SongsOfConquest.Client.SolidCollectionExtensions
{
}

namespace SongsOfConquest.Client.Utils
{
}

namespace SongsOfConquest.Client.Utils.Extensions
{
}
