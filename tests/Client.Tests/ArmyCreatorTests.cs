using EnginePlayer;
using SongsOfConquest.Client.BattleOnly;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.BattleOnly;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class ArmyCreatorTests
    {
        [Fact]
        public void SaveArmyPopupNeedsANameAndSavesTheArmyUnderIt()
        {
            Host host = new Host("BattleOnlyQuickPlayScene");
            host.Frames(2);
            var popup = host.Find("ArmyCreatorSaveArmyPopup").GetComponent<ArmyCreatorSaveArmyPopup>();
            var saveButton = host.Find("ArmyCreatorSaveArmyPopup/_saveButton").GetComponent<UIButton>();
            ArmyCreatorSaveArmyPopup.CloseSaveArmyPopupDestination? closedTo = null;
            popup.OnClosed += x => closedTo = x;

            popup.Open();
            host.Frames(1);
            Assert.False(saveButton.Interactable);
            var container = host.Find("ArmyCreatorSaveArmyPopup/_container");
            Assert.True(container.activeSelf);

            host.Find("ArmyCreatorSaveArmyPopup/_nameField").GetComponent<UITextMeshInputField>().InputFieldValue = "Vanguard";
            Assert.True(saveButton.Interactable);
            host.Click("ArmyCreatorSaveArmyPopup/_saveButton");
            host.Frames(1);

            var saved = ProjectContext.Instance.Container.Resolve<BattleOnlyArmyFileSerializer>().Armies;
            Assert.True(saved.ContainsKey("Vanguard"));
            Assert.Equal("Vanguard", ProjectContext.Instance.Container.Resolve<IClientSettings>().BattleOnlySelectedArmy);
            Assert.Equal(ArmyCreatorSaveArmyPopup.CloseSaveArmyPopupDestination.ArmyCreatorStart, closedTo);
            Assert.False(container.activeSelf);
        }

        [Fact]
        public void SavingUnderATakenNameAsksFirstAndNoKeepsThePopupOpen()
        {
            Host host = new Host("BattleOnlyQuickPlayScene");
            host.Frames(2);
            var popup = host.Find("ArmyCreatorSaveArmyPopup").GetComponent<ArmyCreatorSaveArmyPopup>();
            var saved = ProjectContext.Instance.Container.Resolve<BattleOnlyArmyFileSerializer>();
            saved.SaveArmy(new BattleOnlyArmyDefinition { ArmyName = "Rearguard" });
            ArmyCreatorSaveArmyPopup.CloseSaveArmyPopupDestination? closedTo = null;
            popup.OnClosed += x => closedTo = x;

            popup.Open();
            host.Frames(1);
            var container = host.Find("ArmyCreatorSaveArmyPopup/_container");
            host.Find("ArmyCreatorSaveArmyPopup/_nameField").GetComponent<UITextMeshInputField>().InputFieldValue = "Rearguard";
            host.Click("ArmyCreatorSaveArmyPopup/_saveAndPlayButton");
            host.Frames(1);
            host.Click("ConfirmPopup/_noButton");
            host.Frames(1);

            Assert.True(container.activeSelf);
            Assert.Null(closedTo);
            Assert.Null(saved.Armies["Rearguard"].Commander);
            Assert.True(host.Find("ArmyCreatorSaveArmyPopup/_saveAndPlayButton").GetComponent<UIButton>().Interactable);

            host.Click("ArmyCreatorSaveArmyPopup/_saveAndPlayButton");
            host.Frames(1);
            host.Click("ConfirmPopup/_yesButton");
            host.Frames(1);

            Assert.False(container.activeSelf);
            Assert.Equal(ArmyCreatorSaveArmyPopup.CloseSaveArmyPopupDestination.QuickplayMenu, closedTo);
            Assert.Same(popup.GetComponentInChildren<ArmyCreatorMenu>(true).CurrentArmyDefinition, saved.Armies["Rearguard"]);
        }
    }
}
