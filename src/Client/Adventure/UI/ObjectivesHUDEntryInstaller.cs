/*
 * Binds the serialized ObjectivesHUDEntry settings and a single ObjectivesHUDEntry, exposed as
 * itself and as all its interfaces, in the Zenject container.
 */
using Zenject;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.UI
{
    public class ObjectivesHUDEntryInstaller : MonoInstaller<ObjectivesHUDEntryInstaller>
    {
        [SerializeField] private ObjectivesHUDEntry.Settings _settings;

        public override void InstallBindings()
        {
            Container.Bind<ObjectivesHUDEntry.Settings>().FromInstance(_settings).AsSingle();
            Container.BindInterfacesAndSelfTo<ObjectivesHUDEntry>().AsSingle();
        }
    }
}
