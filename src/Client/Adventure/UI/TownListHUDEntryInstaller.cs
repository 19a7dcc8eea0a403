/*
 * Zenject installer that binds the serialized TownListHUDEntry settings and a single
 * TownListHUDEntry, exposed under its own type and all its interfaces.
 */
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class TownListHUDEntryInstaller : MonoInstaller<TownListHUDEntryInstaller>
    {
        [SerializeField] private TownListHUDEntry.Settings _settings;
        public override void InstallBindings()
        {
            Container.Bind<TownListHUDEntry.Settings>().FromInstance(_settings).AsSingle();
            Container.BindInterfacesAndSelfTo<TownListHUDEntry>().AsSingle();
        }
    }
}
