/*
 * Creates the faction button manager with a button parent and a button factory that instantiates
 * the serialized prefab. Both are scoped so only FactionButtonManager receives them. NonLazy makes
 * the constructor, and so the creation of every faction button, run when the container starts.
 */
using UnityEngine;
using Zenject;




namespace SongsOfConquest.Client.View.Menu.ArmyCreator.FactionSelector
{
    using UI = SongsOfConquest.Client.UI;

    public class FactionButtonManagerInstaller : MonoInstaller<FactionButtonManagerInstaller>
    {
        [SerializeField] private UI.UITransform _buttonParent = null;

        [Space]

        [SerializeField] private GameObject _buttonPrefab = null;

        public override void InstallBindings()
        {
            var settings = new FactionButtonManager.Settings();
            settings.ButtonParent = _buttonParent;

            Container.Bind<FactionButtonManager.Settings>()
                .FromInstance(settings)
                .AsSingle()
                .WhenInjectedInto<FactionButtonManager>();

            Container.BindFactory<UI.IUIButton, UI.UIButtonFactory>()
                .To<UI.UIButton>()
                .FromComponentInNewPrefab(_buttonPrefab)
                .WhenInjectedInto<FactionButtonManager>();

            Container.BindInterfacesAndSelfTo<FactionButtonManager>()
                .AsSingle()
                .NonLazy();
        }
    }
}
