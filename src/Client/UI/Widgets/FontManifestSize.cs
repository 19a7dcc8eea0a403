namespace SongsOfConquest.Client.UI
{
    // The overall text size chosen for the interface.
    public enum FontManifestSize
    {
        Normal,
        Large
    }
}
