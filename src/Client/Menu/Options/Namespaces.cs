// The options menu's sub-namespaces for its audio and toggle parts. The menu system files import
// them; no types live in them yet.
namespace SongsOfConquest.Client.Menu.Options.AudioOptions
{
}

namespace SongsOfConquest.Client.Menu.Options.OptionsToggle
{
}
