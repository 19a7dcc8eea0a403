// The client's own localization helpers. Several menus import this namespace; no types live in
// it yet.
namespace SongsOfConquest.Client.Localization
{
}
