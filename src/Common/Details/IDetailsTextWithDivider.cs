/*
 * Poolable row exposing a symbol text mesh and a main text mesh.
 */
namespace SongsOfConquest.Common.Details
{
    using Client.UI;
    using Client;
    using TMPro;

    public interface IDetailsTextWithDivider : IUITransform, IPoolable
    {
        IUITextMesh SymbolTextMesh { get; }
        IUITextMesh TextMesh { get; }
    }
}
