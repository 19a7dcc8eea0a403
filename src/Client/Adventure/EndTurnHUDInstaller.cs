/*
 * Binds the serialized EndTurnHUD settings and one EndTurnHUD under its interfaces and its own
 * type, created at install time because of NonLazy.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class EndTurnHUDInstaller : MonoInstaller<EndTurnHUDInstaller>
    {
        [SerializeField]
        private EndTurnHUD.Settings _settings;

        public override void InstallBindings()
        {
            Container.Bind<EndTurnHUD.Settings>().FromInstance(_settings).AsSingle();
            Container.BindInterfacesAndSelfTo<EndTurnHUD>().AsSingle().NonLazy();
        }
    }
}
