// The client's preference systems. The wielder list imports this namespace; no types live in it
// yet.
namespace SongsOfConquest.Client.Preferences.Systems
{
}
