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
    }
}
