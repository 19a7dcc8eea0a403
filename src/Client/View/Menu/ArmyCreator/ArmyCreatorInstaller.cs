/*
 * Binds the army creator's services: an army serializer, a single ArmyReferenceBuilder that
 * receives the slot count, and the faction and army selector facades taken from child
 * GameObjectContexts. It then copies the inspector's buttons and level dropdown into
 * ArmyCreatorManager.Settings and creates the manager eagerly.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector;
using SongsOfConquest.Client.View.Menu.ArmyCreator.FactionSelector;
using SongsOfConquest.Common.Army;
using SongsOfConquest.Common.DTO;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator
{
    public class ArmyCreatorInstaller : MonoInstaller<ArmyCreatorInstaller>
    {
        /// <summary>
        /// Number of unit slots, default 9. It is injected as a plain int only into
        /// ArmyReferenceBuilder.
        /// </summary>
        [Header("ArmyDefinition Settings")]
        [SerializeField] private int _unitSlotCount = 9;

        [SerializeField] private GameObjectContext _factionSelectorContext;
        [SerializeField] private GameObjectContext _armySelectorContext;

        [Header("Army Creator Manager Settings")]
        public UIButton BackButton;
        public UIButton SaveButton;
        public UIButton NextButton;
        public UIButton RandomizeButton;
        public UIButton ResetButton;
        public UITextMeshDropdown LevelDropdown;

        public override void InstallBindings()
        {
            Container.Bind<IArmySerializer>().To<ArmySerializer>().AsSingle();
            // WhenInjectedInto stops this bare int from satisfying int dependencies of other
            // classes.
            Container.BindInstance(_unitSlotCount).AsSingle().WhenInjectedInto<ArmyReferenceBuilder>();
            Container.Bind<ArmyReferenceBuilder>().AsSingle();
            // FromMethod defers the lookup until a facade is first requested. The context then
            // goes through LazyInject before its own Container resolves the facade.
            Container.Bind<IFactionSelectorFacade>().FromMethod((_) => Container.LazyInject(_factionSelectorContext).Container.Resolve<IFactionSelectorFacade>());
            Container.Bind<IArmySelectorFacade>().FromMethod((_) => Container.LazyInject(_armySelectorContext).Container.Resolve<IArmySelectorFacade>());


            // A new Settings object is filled from the public inspector fields and is visible only
            // to ArmyCreatorManager.
            var settings = new ArmyCreatorManager.Settings();
            settings.BackButton = BackButton;
            settings.SaveButton = SaveButton;
            settings.NextButton = NextButton;
            settings.RandomizeButton = RandomizeButton;
            settings.ResetButton = ResetButton;
            settings.LevelDropdown = LevelDropdown;

            Container.Bind<ArmyCreatorManager.Settings>().FromInstance(settings).AsSingle().WhenInjectedInto<ArmyCreatorManager>();
            // NonLazy builds the manager at install time and binds all its interfaces to the same
            // instance.
            Container.BindInterfacesAndSelfTo<ArmyCreatorManager>().AsSingle().NonLazy();
        }
    }
}
