/*
 * Poolable pause menu opened for a SceneType, with an optional game and an animate flag that
 * defaults to false. Open returns an Async yielding a PauseResponse, and Hide is a separate call.
 */
namespace _8_UILayer.ClientView.Menu.Paus
{
    using Cysharp.Threading.Tasks;
    using Fennelia.Networking;
    using SongsOfConquest.Client.Menu;
    using SongsOfConquest.Client.UI;
    using Fennelia.Utilities;
    using SongsOfConquest.Client.Menu.Loading;
    using TMPro;

    public interface IPauseMenu : IMenu, IPoolable
    {
        Async<PauseResponse> Open(SceneType sceneType, IGame game = null, bool animate = false);
        void Hide();
    }

}
