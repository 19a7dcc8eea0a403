/*
 * Binds the scene-assigned transforms into a UnitSlotManager.Settings instance that is injected
 * only into UnitSlotManager. It also binds a UnitSlot factory that builds each slot from the
 * prefab in its own sub-container. UnitSlotManager is bound as a non-lazy single, so it is
 * constructed with the context and its Initialize, LateTick and Dispose interfaces are registered.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
  public class UnitSlotManagerInstaller : MonoInstaller<UnitSlotManagerInstaller>
  {
    [SerializeField]
    private UITransform _transform;
    [SerializeField]
    private SongsOfConquest.Client.UI.UnityTransform[] _slotTransforms;
    [SerializeField]
    private SongsOfConquest.Client.UI.UnityTransform _slotContainerTransform;
    [Space]
    [SerializeField]
    private GameObject _slotPrefab;

    public override void InstallBindings()
    {
      Container.Bind<UnitSlotManager.Settings>().FromInstance(new UnitSlotManager.Settings()
      {
        Transform = _transform,
        SlotTransforms = _slotTransforms,
        SlotContainerTransform = _slotContainerTransform
      }).AsSingle().WhenInjectedInto<UnitSlotManager>();
      Container.BindFactory<UnitSlot, UnitSlot.Factory>().FromSubContainerResolve().ByNewContextPrefab(_slotPrefab);
      Container.BindInterfacesAndSelfTo<UnitSlotManager>().AsSingle().NonLazy();
    }
  }
}
