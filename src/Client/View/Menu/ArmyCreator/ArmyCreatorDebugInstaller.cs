/*
 * Sets up a debug controller for the army creator that switches the faction and army selectors
 * between attacker, defender and online layouts with keys A, D and O, and sets the builder's
 * faction with Q and W. InstallIfInitialScene swaps in the inspector's ArmySelectorSettings and
 * gives Settings only to DebugController. It then binds the controller as a non-lazy singleton, so
 * Zenject builds it at install, calls Initialize once and calls Tick every frame. The constructor
 * fills the ArmyReferenceBuilder from DefaultArmy before the controller handles any input.
 */
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector;
using SongsOfConquest.Client.View.Menu.ArmyCreator.FactionSelector;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Army;
using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator
{
    using Input = UnityEngine.Input;

    public class ArmyCreatorDebugInstaller : AbstractDebugMonoInstaller
    {
        /// <summary>
        /// Serializable so the inspector can edit it as part of Settings on the installer.
        /// </summary>
        [Serializable]
        public class DebugSettings
        {
            public ArmySelectorSettings ArmySelectorSettings;
            public ArmyReference DefaultArmy;
        }

        /// <summary>
        /// Inspector-assigned. Its ArmySelectorSettings replaces the container's binding, and the
        /// object as a whole is injected only into DebugController.
        /// </summary>
        public DebugSettings Settings;

        public class DebugController : ITickable, IInitializable
        {
            private ArmyReferenceBuilder _armyReferenceBuilder;
            private IFactionSelectorFacade _factionSelectorFacade;
            private IArmySelectorFacade _armySelectorFacade;

            [Inject]
            public DebugController (DebugSettings settings, ArmyReferenceBuilder armyReferenceBuilder, IFactionSelectorFacade factionSelectorFacade, IArmySelectorFacade armySelectorFacade)
            {
                // The three facades and settings are checked in turn, so the exception names the
                // first null argument; the builder is checked inline on assignment below.
                if (settings == null)
                {
                    throw new ArgumentNullException("settings");
                }

                if (factionSelectorFacade == null)
                {
                    throw new ArgumentNullException("factionSelectorFacade");
                }

                if (armySelectorFacade == null)
                {
                    throw new ArgumentNullException("armySelectorFacade");
                }

                _armyReferenceBuilder = armyReferenceBuilder ?? throw new ArgumentNullException("armyReferenceBuilder");
                // Replace runs in the constructor, so the builder already holds DefaultArmy when
                // Initialize and Tick first run.
                _armyReferenceBuilder.Replace(settings.DefaultArmy);

                _factionSelectorFacade = factionSelectorFacade;
                _armySelectorFacade = armySelectorFacade;
            }

            public void Initialize()
            {
                // Starts in the attacker layout, the same state that pressing A selects.
                _factionSelectorFacade.UpdateLayout(FactionSelectorLayout.Attacker);
                _armySelectorFacade.UpdateLayout(ArmySelectorLayout.Attacker);
            }

            /// <summary>
            /// Each key is tested on its own, so several can apply in one frame. If A and D are
            /// pressed together, D runs later and its layout stays; O runs after both.
            /// </summary>
            public void Tick()
            {
                if (Input.GetKeyDown(KeyCode.A))
                {
                    _factionSelectorFacade.UpdateLayout(FactionSelectorLayout.Attacker);
                    _armySelectorFacade.UpdateLayout(ArmySelectorLayout.Attacker);
                }

                if (Input.GetKeyDown(KeyCode.D))
                {
                    _factionSelectorFacade.UpdateLayout(FactionSelectorLayout.Defender);
                    _armySelectorFacade.UpdateLayout(ArmySelectorLayout.Defender);
                }

                if (Input.GetKeyDown(KeyCode.O))
                {
                    _factionSelectorFacade.UpdateLayout(FactionSelectorLayout.Online);
                    _armySelectorFacade.UpdateLayout(ArmySelectorLayout.Online);
                }

                if (Input.GetKeyDown(KeyCode.Q))
                {
                    // Q and W pass fixed faction indices 0 and 1 to the builder.
                    SetCommanderFaction(0);
                }

                if (Input.GetKeyDown(KeyCode.W))
                {
                    SetCommanderFaction(1);
                }
            }

            private void SetCommanderFaction(int factionIndex)
            {
                _armyReferenceBuilder.SetFaction(factionIndex);
            }
        }

        public override void InstallIfInitialScene()
        {
            // Rebind drops any earlier ArmySelectorSettings binding, so selectors resolved later
            // receive the inspector instance.
            Container.Rebind<ArmySelectorSettings>().To<ArmySelectorSettings>().FromInstance(Settings.ArmySelectorSettings).AsCached();
            Container.BindInstance(Settings).WhenInjectedInto<DebugController>();
            // NonLazy creates the controller during install even though nothing asks for it, which
            // is what triggers the DefaultArmy replace.
            Container.BindInterfacesAndSelfTo<DebugController>().AsSingle().NonLazy();
        }

        /// <summary>
        /// Nothing extra is installed for editor-only runs.
        /// </summary>
        public override void InstallIfUnityEditor()
        {
            
        }
    }
}
