/*
 * Zenject installer that binds the serialized Settings as one shared instance, and
 * NotificationHUDEntry as a single instance reachable through its own type and every interface it
 * implements.
 */
namespace SongsOfConquest.Client.Adventure.UI
{
    using UnityEngine;
    using Zenject;

    public class NotificationHUDEntryInstaller : MonoInstaller<NotificationHUDEntryInstaller>
    {
        #region Serialized fields
        [SerializeField] private NotificationHUDEntry.Settings _settings;
        #endregion

        #region Public methods
        public override void InstallBindings()
        {
            Container.Bind<NotificationHUDEntry.Settings>().FromInstance(_settings).AsSingle();
            Container.BindInterfacesAndSelfTo<NotificationHUDEntry>().AsSingle();
        }
        #endregion
    }
}
