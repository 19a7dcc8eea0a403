// UI sub-namespaces that the client files import; nothing of theirs is used yet.
namespace SongsOfConquest.Client.UI.Feedback
{
}

namespace SongsOfConquest.Client.UI.Loading
{
}

namespace SongsOfConquest.Client.UI.SettingsMenu
{
}

namespace SongsOfConquest.Client.Ui
{
}

namespace SongsOfConquest.Client.Ui.StringFormatter
{
}

namespace SongsOfConquest.UI
{
}
