namespace SongsOfConquest.Client.UI
{
    // A view handed out by a pool: shown (Active) while in use, hidden while pooled.
    public interface IPoolable
    {
        bool Active { get; set; }
    }
}
