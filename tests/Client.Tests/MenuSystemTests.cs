using EnginePlayer;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class MenuSystemTests
    {
        private static IMenuSystem StartMenuSystem(out Host host)
        {
            host = new Host();
            host.Frames(2);
            return ProjectContext.Instance.Container.Resolve<IMenuSystemManager>().Main;
        }

        [Fact]
        public void MessageOpensThePopupAndItsButtonAnswersAndClosesIt()
        {
            IMenuSystem menuSystem = StartMenuSystem(out Host host);

            Async<AsyncResponse> answer = menuSystem.AskQuestion("Header", "Body", "Yes", "No");
            host.Frames(1);
            Assert.True(menuSystem.IsOpen<SongsOfConquest.Client.Menu.Popup.IPopupMenu>());

            host.Click("PopupMenuInstaller/PositiveButton");
            host.Frames(1);
            Assert.True(answer.IsCompleted);
            Assert.True(answer.Result.Success);
            Assert.False(menuSystem.IsOpen<SongsOfConquest.Client.Menu.Popup.IPopupMenu>());
        }

        [Fact]
        public void ConfirmPopupAnswersYesAndNo()
        {
            IMenuSystem menuSystem = StartMenuSystem(out Host host);

            Async<bool> yes = menuSystem.ShowConfirmPopup("Title", "Description", UnityEngine.Vector2.zero);
            host.Frames(1);
            host.Click("ConfirmPopup/_yesButton");
            Async<bool> no = menuSystem.ShowConfirmPopup("Title", "Description", UnityEngine.Vector2.zero);
            host.Frames(1);
            host.Click("ConfirmPopup/_noButton");

            Assert.True(yes.IsCompleted && yes.Result);
            Assert.True(no.IsCompleted && !no.Result);
        }

        [Fact]
        public void BlockingMessageShowsUntilItsOwnerHidesIt()
        {
            IMenuSystem menuSystem = StartMenuSystem(out Host host);
            object owner = new object();

            menuSystem.ShowBlockingMessage(owner, "Header", "Reconnecting");
            host.Frames(1);
            Assert.Contains("\"Reconnecting\"", host.Dump());
            Assert.NotNull(host.Find("BlockingSystemMessageMenuInstaller/ContainerCanvasGroup"));

            menuSystem.HideBlockingMessage(new object());
            Assert.NotNull(host.Find("BlockingSystemMessageMenuInstaller/ContainerCanvasGroup"));
            menuSystem.HideBlockingMessage(owner);
            host.Frames(1);
            Assert.Null(host.Find("BlockingSystemMessageMenuInstaller/ContainerCanvasGroup"));
        }

        [Fact]
        public void MenuFactoryBuildsAToggleUnderItsParentThatCallsBackItsValue()
        {
            StartMenuSystem(out Host host);
            DiContainer scene = host.Find("SceneContext").GetComponent<SceneContext>().Container;
            SongsOfConquest.Client.Menu.Utils.IMenuFactoryCollection factory = scene.Resolve<SongsOfConquest.Client.Menu.Utils.IMenuFactoryCollection>();
            SongsOfConquest.Client.UI.IUITransform parent = new UnityEngine.GameObject("Parent").AddComponent<SongsOfConquest.Client.UI.UITransform>();
            bool? value = null;

            SongsOfConquest.Client.UI.IUIToggle toggle = factory.CreateToggle(parent, "Music", "Plays music", false, v => value = v);
            host.Click(toggle.MonoTransform.gameObject.name + "/_toggle");

            Assert.Same(parent.MonoTransform, toggle.MonoTransform.parent);
            Assert.True(value);
            var created = new System.Collections.Generic.List<SongsOfConquest.Client.UI.IUIToggle>();
            factory.GetCreatedToggles(created);
            Assert.Equal(new[] { toggle }, created);
        }

        [Fact]
        public void PauseShowsTheBlockerBehindItAndResumeClosesBoth()
        {
            IMenuSystem menuSystem = StartMenuSystem(out Host host);
            UnityEngine.GameObject blocker = host.Find("PauseMenuUIBlockerInstaller").transform.Find("Blocker").gameObject;
            Assert.False(blocker.activeSelf);

            menuSystem.ShowPause();
            host.Frames(1);
            Assert.True(menuSystem.IsOpen<_8_UILayer.ClientView.Menu.Paus.IPauseMenu>());
            Assert.True(blocker.activeSelf);

            host.Click("PauseMenuInstaller/ResumeButton");
            Assert.False(menuSystem.IsOpen<_8_UILayer.ClientView.Menu.Paus.IPauseMenu>());
            Assert.False(blocker.activeSelf);
        }
    }
}
