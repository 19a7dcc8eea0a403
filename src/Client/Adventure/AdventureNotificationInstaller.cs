/*
 * Registers the adventure notification service and its two panel pools with Zenject. The settings
 * instance and both pools are bound only for injection into AdventureNotification.
 * AdventureNotification is bound with its interfaces as a non-lazy singleton, so the container
 * builds it at startup and hands it these dependencies. Each pool instantiates its prefab and
 * places the component under _parent.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
public class AdventureNotificationInstaller : MonoInstaller<AdventureNotificationInstaller> {

    [SerializeField]
    private GameObject _simplePanelPrefab = default;

    [SerializeField]
    private GameObject _detailedPanelPrefab = default;

    [SerializeField]
    private AdventureNotification.Settings _settings = default;

    [SerializeField]
    private Transform _parent = default;
    
    #region MonoInstaller
    public override void InstallBindings() {
        //Needs to be on top of "UI" Canvas
        transform.SetSiblingIndex(0);
        
        Container.Bind<AdventureNotification.Settings>().FromInstance(_settings).AsSingle().WhenInjectedInto<AdventureNotification>();
        // NonLazy makes the container create the service during installation instead of on its
        // first request.
        Container.BindInterfacesAndSelfTo<AdventureNotification>().AsSingle().NonLazy();

        // Simple notifications are built from _simplePanelPrefab, and the container is chosen by
        // the same injection-target rule as the settings.
        Container.BindMemoryPoolCustomInterface<SimpleNotification, SongsOfConquest.Client.UI.UIPool<SimpleNotification>, SongsOfConquest.Client.UI.IUIPool<SimpleNotification>>(false).FromComponentInNewPrefab(_simplePanelPrefab).UnderTransform(_parent).WhenInjectedInto<AdventureNotification>().NonLazy();
        // FromComponentInNewPrefab looks up IconNotification on the detailed prefab, so that
        // prefab must carry the component.
        Container.BindMemoryPoolCustomInterface<IconNotification, SongsOfConquest.Client.UI.UIPool<IconNotification>, SongsOfConquest.Client.UI.IUIPool<IconNotification>>(false).FromComponentInNewPrefab(_detailedPanelPrefab).UnderTransform(_parent).WhenInjectedInto<AdventureNotification>().NonLazy();

    }
    #endregion

}
}
