/*
 * Builds the system popup canvas and its children at install time and binds them for
 * SystemPopupManager. The canvas and blocker are instantiated right away. The popup and EULA popup
 * are created from their prefabs under the canvas when the singleton is first resolved.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client
{
    public class SystemPopupInstaller : ScriptableObjectInstaller<SystemPopupInstaller>
    {
        [SerializeField] private SystemPopupCanvas _canvasPrefab;
        [SerializeField] private SystemPopupBlocker _blockerPrefab;
        [SerializeField] private SystemPopup _popupPrefab;
        [SerializeField] private EULAPopup _eulaPopup;

        public override void InstallBindings()
        {
            var canvas = Container.InstantiatePrefab(_canvasPrefab).GetComponent<SystemPopupCanvas>();
            var blocker = UnityEngine.GameObject.Instantiate(_blockerPrefab.gameObject, canvas.transform).GetComponent<ISystemPopupBlocker>();

            // WhenInjectedInto limits these bindings to SystemPopupManager, so other classes
            // cannot receive the canvas, blocker or popups through them.
            Container.Bind<ISystemPopupCanvas>().FromInstance(canvas).AsSingle().WhenInjectedInto<SystemPopupManager>();
            Container.Bind<ISystemPopupBlocker>().FromInstance(blocker).AsSingle().WhenInjectedInto<SystemPopupManager>();

            Container.BindInterfacesTo<SystemPopup>().FromComponentInNewPrefab(_popupPrefab).UnderTransform(canvas.transform).AsSingle().WhenInjectedInto<SystemPopupManager>();
            Container.BindInterfacesTo<EULAPopup>().FromComponentInNewPrefab(_eulaPopup).UnderTransform(canvas.transform).AsSingle().WhenInjectedInto<SystemPopupManager>();
            Container.BindInterfacesTo<SystemPopupManager>().AsSingle();
        }
    }
}
