/*
 * Hands the scene's picker widgets and the button prefab to a TroopPicker through Zenject
 * bindings.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector {
    public class TroopPickerInstaller:MonoInstaller<TroopPickerInstaller> {
        [SerializeField]
        private UITransform _buttonParent;
        [SerializeField]
        private UITextMesh _headerText;
        [SerializeField]
        private UITextMesh _paginationText;
        [SerializeField]
        private UIButton _previousButton;
        [SerializeField]
        private UIButton _nextButton;
        [SerializeField]
        private UIToggle _upgradeToggle;
        [SerializeField, Space]
        private TroopPickerButton _buttonPrefab;
        public override void InstallBindings() {
            var settings = new TroopPicker.Settings {
                ButtonParent = _buttonParent,
                HeaderText = _headerText,
                PaginationText = _paginationText,
                PreviousButton = _previousButton,
                NextButton = _nextButton,
                UpgradeToggle = _upgradeToggle,
            };
            // Only TroopPicker can receive this Settings instance.
            Container.Bind<TroopPicker.Settings>().FromInstance(settings).AsSingle().WhenInjectedInto<TroopPicker>();
            // Each Create call instantiates a new copy of the button prefab and returns its
            // ITroopPickerButton component.
            Container.BindFactory<ITroopPickerButton, TroopPickerButtonFactory>().To<ITroopPickerButton>().FromComponentInNewPrefab(_buttonPrefab.gameObject).WhenInjectedInto<TroopPicker>();
            // NonLazy builds the picker when the bindings are installed. Binding its interfaces
            // registers IInitializable and IDisposable, so Zenject calls Initialize and Dispose.
            Container.BindInterfacesAndSelfTo<TroopPicker>().AsSingle().NonLazy();
        }
    }
}
