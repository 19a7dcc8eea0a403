namespace SongsOfConquest.Client.Game
{
    // Bound in the adventure scene only when the local client has taken over as host.
    public interface INewHost
    {
    }
}
