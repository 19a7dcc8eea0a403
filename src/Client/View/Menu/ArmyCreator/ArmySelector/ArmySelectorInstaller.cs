/*
 * Wires the army selector. It binds the serialized settings, a single Treasury behind ITreasury,
 * and the facade. The facade is added as a new component on this installer's game object and
 * created eagerly, when the container starts.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
    public class ArmySelectorInstaller : MonoInstaller<ArmySelectorInstaller>
    {
        [SerializeField] private ArmySelectorSettings _settings = null;

        public override void InstallBindings()
        {
            Container.Bind<ArmySelectorSettings>()
                .FromInstance( _settings )
                .AsSingle();

            Container.Bind<ITreasury>()
                .To<Treasury>()
                .AsSingle();

            Container.BindInterfacesAndSelfTo<ArmySelectorFacade>()
                .FromNewComponentOn(gameObject)
                .AsSingle()
                .NonLazy();
        }
    }
}
