using EnginePlayer;
using SongsOfConquest.Client;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.UI;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class SceneLoaderTests
    {
        [Fact]
        public void LoadingScreenStaysUntilTheLoadIsFinalized()
        {
            Host host = new Host();
            ISceneLoader sceneLoader = ProjectContext.Instance.Container.Resolve<ISceneLoader>();

            sceneLoader.Load(SceneType.MainMenu, new SceneLoaderOptions { UseLoadingScreen = true, RequireInputToContinue = false });
            host.Frames(4);
            Assert.Equal(SceneLoaderState.NeedFinishingStep, sceneLoader.State);
            Assert.True(SceneManager.GetSceneByName("LoadingScreen").isLoaded);

            host.Frames(60);
            Assert.Equal(SceneLoaderState.LoadedSuccessfully, sceneLoader.State);
            Assert.False(SceneManager.GetSceneByName("LoadingScreen").isLoaded);
            Assert.Equal(SceneType.MainMenu, sceneLoader.Current);
        }

        [Fact]
        public void PopupLayerIsPushedWhileOpenAndTryPopOnlyPopsWhatIsOnTheStack()
        {
            Host host = new Host();
            host.Frames(2);
            IUISelectionLayerStack stack = ProjectContext.Instance.Container.Resolve<IUISelectionLayerStack>();

            host.Click("MainMenuInstaller/QuitButton");
            UISelectionLayer layer = host.Find("QuitToDesktopPopupInstaller/SelectionLayer").GetComponent<UISelectionLayer>();
            Assert.True(stack.IsLayerOnStack(layer));

            Assert.True(stack.TryPop(layer));
            Assert.False(stack.TryPop(layer));
        }
    }
}
