// Stand-in for the game toolkit's logger: the client only names it in a using alias and calls nothing on it.
namespace Fennelia.Utilities
{
    public static class Logger
    {
    }
}
