/*
 * Gathers one slot's scene widgets into UnitSlot.Settings and binds a single UnitSlot to them in
 * this installer's container.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector {
    public class UnitSlotInstaller:MonoInstaller<UnitSlotInstaller> {
        [SerializeField]
        private UITransform _transform;
        [SerializeField]
        private UIButton _button;
        [SerializeField]
        private UITextMeshInputField _sizeInputField;
        [SerializeField]
        private UIImage _sizeLockedIcon;
        [SerializeField]
        private UITextMesh _costText;
        [SerializeField]
        private UISlider _sizeSlider;
        [SerializeField]
        private UIToggle _upgradeToggle;
        public override void InstallBindings() {
            var settings = new UnitSlot.Settings {
                Transform = _transform,
                Button = _button,
                SizeInputField = _sizeInputField,
                SizeLockedIcon = _sizeLockedIcon,
                CostText = _costText,
                SizeSlider = _sizeSlider,
                UpgradeToggle = _upgradeToggle
            };
            // This Settings instance can only be injected into UnitSlot.
            Container.Bind<UnitSlot.Settings>().FromInstance(settings).AsSingle().WhenInjectedInto<UnitSlot>();
            // NonLazy creates the slot as soon as the bindings are installed. Binding its
            // interfaces registers IDisposable, so the container calls Dispose to remove the
            // widget handlers.
            Container.BindInterfacesAndSelfTo<UnitSlot>().AsSingle().NonLazy();
        }
    }
}
