/*
 * Registers DebugStatsMonitor as a single instance under all its interfaces, passing this asset's
 * monitor prefab as a constructor argument.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Debugging
{
    public class DebugStatsMonitorInstaller : ScriptableObjectInstaller<DebugStatsMonitorInstaller>
    {
        [SerializeField]
        private UnityTransform _monitorPrefab;

        public override void InstallBindings()
        {
            Container.BindInterfacesTo<DebugStatsMonitor>().AsSingle().WithArguments(_monitorPrefab);
        }
    }
}
