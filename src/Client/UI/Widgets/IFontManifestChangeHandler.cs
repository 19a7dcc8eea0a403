/*
 * Callback for objects told when the current font manifest is replaced.
 */
namespace SongsOfConquest.Client.UI
{
    public interface IFontManifestChangeHandler
    {
        void OnFontManifestChanged(IFontManifest newManifest);
    }
}
