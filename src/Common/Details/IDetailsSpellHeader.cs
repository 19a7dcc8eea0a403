/*
 * Poolable spell header with separate header and sub-header text meshes, matching the two strings
 * of CreateSpellHeader.
 */
namespace SongsOfConquest.Common.Details
{
    using SongsOfConquest.Client;
    using SongsOfConquest.Client.UI;
    using TMPro;

    public interface IDetailsSpellHeader : IUITransform, IPoolable
    {
        IUITextMesh Header { get; }
        IUITextMesh SubHeader { get; }
    }
}
