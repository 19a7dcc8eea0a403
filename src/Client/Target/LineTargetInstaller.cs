/*
 * A Zenject installer asset that supplies its serialized settings only to LineTargetRenderer. It
 * also binds every interface of that renderer to one shared instance.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Target
{
    [CreateAssetMenu(fileName = "LineTargetInstaller", menuName = "Installers/LineTargetInstaller")]
    public class LineTargetInstaller: ScriptableObjectInstaller<LineTargetInstaller>
    {
        [SerializeField] private LineTargetRenderer.Settings _settings;
        
        public override void InstallBindings()
        {
            // WhenInjectedInto limits these settings to LineTargetRenderer, so other consumers
            // cannot resolve them.
            Container.Bind<LineTargetRenderer.Settings>()
                .FromInstance(_settings)
                .AsSingle()
                .WhenInjectedInto<LineTargetRenderer>();
            Container.BindInterfacesTo<LineTargetRenderer>().AsSingle();
        }
    }
}
