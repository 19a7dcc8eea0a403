// Menu sub-namespaces that the client files import; nothing of theirs is used yet.
namespace SongsOfConquest.Client.Menu.ArmyCreator
{
}

namespace SongsOfConquest.Client.Menu.ArmyCreator.ArmySelector
{
}

namespace SongsOfConquest.Client.Menu.Common.ListView
{
}

namespace SongsOfConquest.Client.Menu.Controlled.Kingdom
{
}

namespace SongsOfConquest.Client.Menu.Controller
{
}

namespace SongsOfConquest.Client.Menu.DialogueSystem
{
}

namespace SongsOfConquest.Client.Menu.IO
{
}

namespace SongsOfConquest.Client.Menu.Multiplayer
{
}

namespace SongsOfConquest.Client.Menu.Online.Messages
{
}

namespace SongsOfConquest.Client.Menu.Online.Systems
{
}

namespace SongsOfConquest.Client.Menu.ScreenMessage.Windows
{
}
