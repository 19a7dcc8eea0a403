using EnginePlayer;
using Xunit;
using Zenject;

namespace Client.Tests
{
    [Collection("Player")]
    public class ArmyCreatorTests
    {
        [Fact]
        public void TheSaveButtonOpensTheSaveArmyPopupWhichNeedsANameSavesUnderItAndAsksBeforeReplacingASavedArmy()
        {
            Host host = new Host("BattleOnlyQuickPlayScene");
            Assert.DoesNotContain("_nameField", host.Dump());

            host.Execute("click _armyContainer/_saveButton");
            Assert.Contains("    _saveButton\n      _button [button, disabled]\n", host.Dump());
            host.Execute("type _container/_nameField Vanguard");
            string dump = host.Dump();
            Assert.Contains("_armyNameText \"Vanguard\"", dump);
            Assert.Contains("    _saveButton\n      _button [button]\n", dump);
            host.Execute("click _container/_saveButton");
            Assert.DoesNotContain("_nameField", host.Dump());

            host.Execute("click _armyContainer/_saveButton");
            host.Execute("type _container/_nameField Vanguard");
            host.Execute("click _container/_saveAndPlayButton");
            Assert.Contains("_title \"Common/AreYouSure\"", host.Dump());
            host.Execute("click _noButton");
            dump = host.Dump();
            Assert.Contains("_nameField", dump);
            Assert.Contains("    _saveAndPlayButton\n      _button [button]\n", dump);
            host.Execute("click _container/_saveAndPlayButton");
            host.Execute("click _yesButton");
            Assert.DoesNotContain("_nameField", host.Dump());
        }

        [Fact]
        public void HotseatBattleStartsWithTheArmiesPickedForBothSides()
        {
            Host host = new Host();
            host.Frames(2);
            var factions = (SongsOfConquest.Common.FactionLookup)ProjectContext.Instance.Container.Resolve<SongsOfConquest.Common.IFactionLookup>();
            var wielders = (SongsOfConquest.Common.WielderLookup)ProjectContext.Instance.Container.Resolve<SongsOfConquest.Common.IWielderLookup>();
            foreach (int index in new[] { 0, 1, 2 })
            {
                // The start's factions (Neutral, Arleon) get their units replaced by two priced ones each; a third faction is added.
                bool seeded = index < factions.FactionCount;
                var faction = seeded ? (SongsOfConquest.Common.FactionDefinition)factions.GetFaction(index) : new SongsOfConquest.Common.FactionDefinition(index, "Factions/" + index) { Visuals = new SongsOfConquest.Client.View.VisualDefinitions.VisualFactionDefinition() };
                faction.Units.Clear();
                foreach (int unit in new[] { 0, 1 })
                {
                    faction.Units.Add(new SongsOfConquest.Common.FactionUnitEntry { Vanilla = new SongsOfConquest.Common.Gamestate.Unit.UnitDefinition(index, unit, "Units/" + index + unit, 10 * (unit + 1)), Visuals = new SongsOfConquest.Common.UnitVisualDefinition { Prefab = new UnityEngine.GameObject("Unit" + index + unit) } });
                    UnityEngine.Object.DontDestroyOnLoad(faction.Units[unit].Visuals.Prefab);
                }
                if (!seeded)
                {
                    factions.AddFaction(faction);
                }
                foreach (int commander in new[] { 0, 1, 2 })
                {
                    wielders.Add(new SongsOfConquest.Common.CommanderDefinition("Commander" + index + commander, index, "Commanders/" + index + commander));
                }
            }
            var sceneLoader = ProjectContext.Instance.Container.Resolve<SongsOfConquest.Client.ISceneLoader>();
            sceneLoader.Load(SongsOfConquest.Client.Menu.Loading.SceneType.ArmyCreator, SongsOfConquest.Client.Menu.Loading.SceneLoaderOptions.NoLoadingScreen, x => x.Bind<SongsOfConquest.Common.NetworkLocation>().FromInstance(SongsOfConquest.Common.NetworkLocation.Local));
            host.Frames(3);
            // The pickers' buttons are made from one prefab each, so they are told apart by their place under their parent.
            void Press(string context, int parent, int button)
            {
                var parents = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(host.Find(context).GetComponentsInChildren<UnityEngine.Transform>(), t => t.name == "_buttonParent"));
                var target = parents[parent < 0 ? parents.Count + parent : parent].GetChild(button).Find("_button").gameObject;
                UnityEngine.EventSystems.ExecuteEvents.Execute(target, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
                host.Frames(2);
            }
            void PickArmy(int factionButton, int troopButton)
            {
                Press("_factionSelectorContext", 0, factionButton);
                Press("_armySelectorContext", -1, 0);
                Press("_armySelectorContext", 0, troopButton);
                Press("_armySelectorContext", 0, troopButton);
                Assert.True(host.Find("ArmyCreatorInstaller/NextButton/_button").GetComponent<UnityEngine.UI.Button>().interactable);
                host.Click("ArmyCreatorInstaller/NextButton/_button");
                host.Frames(2);
            }
            PickArmy(0, 0);
            PickArmy(1, 1);
            host.Frames(5);

            Assert.Equal(SongsOfConquest.Client.Menu.Loading.SceneType.Battle, sceneLoader.Current);
            var battleScene = System.Linq.Enumerable.First(UnityEngine.SceneManagement.SceneManager.GetSceneByName("Battle").GetRootGameObjects(), x => x.GetComponent<SceneContext>() != null).GetComponent<SceneContext>();
            var settings = battleScene.Container.Resolve<SongsOfConquest.Client.Battle.AsyncOperations.AOSetupBattle.Settings>();
            Assert.Equal(new[] { (1, 0, 1), (1, 0, 1) }, System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(settings.AttackerArmy.Troops, t => t.Size > 0), t => (t.FactionIndex, t.UnitIndex, t.Size)));
            Assert.Equal("Ela", settings.AttackerArmy.Commander.Name);
            Assert.Equal(new[] { (2, 1, 1), (2, 1, 1) }, System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(settings.DefenderArmy.Troops, t => t.Size > 0), t => (t.FactionIndex, t.UnitIndex, t.Size)));
            Assert.Equal("Commander20", settings.DefenderArmy.Commander.Name);
        }
    }
}
