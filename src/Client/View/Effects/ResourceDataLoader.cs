namespace SongsOfConquest.Client.View.Effects
{
    /// <summary>
    /// Loads the data of the effect playground from the game's resources. The playground creates
    /// one before its first cast; it reads nothing from it yet.
    /// </summary>
    public class ResourceDataLoader
    {
    }
}
