// The client's input commands. The claim menu imports this namespace; no command types live in
// it yet.
namespace SongsOfConquest.Client.Input.Commands
{
}
