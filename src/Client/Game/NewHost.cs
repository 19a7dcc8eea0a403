/*
 * Empty marker bound into the adventure scene only for the new host.
 */
namespace SongsOfConquest.Client.Game
{
    public class NewHost : INewHost
    {
    }
}
