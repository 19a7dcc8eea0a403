/*
 * Holds a prefab reference for each menu widget and turns them into Zenject factory bindings.
 * Install creates a subcontainer of the given container and binds one factory per prefab there,
 * each usable only when injected into MenuFactoryCollection. It then binds that collection as one
 * instance under all its interfaces, resolves it and publishes it to the parent container. With no
 * identifier the parent gets it as IMenuFactoryCollection; with one it gets it as
 * IConcreteMenuFactoryCollection under that id, so collections built from different settings
 * assets can sit side by side in one container.
 */
using UnityEngine;
using Zenject;
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Menu.Utils
{
    public class MenuFactoryCollectionSettings : ScriptableObject
    {
        public UIText TextPrefab;
        public UITextMesh TextMeshPrefab;
        public UIInputField InputFieldPrefab;
        public UITextMeshInputField TextMeshInputFieldPrefab;
        public UITimeInputField TimeInputFieldPrefab;
        public UIButton ButtonPrefab;
        /// <summary>
        /// Used only by the button factory bound under the "clean" id.
        /// </summary>
        public UIButton CleanButton;
        public UISlider SliderPrefab;
        public UIToggle TogglePrefab;
        /// <summary>
        /// Used only by the toggle factory bound under the "tiny" id.
        /// </summary>
        public UIToggle ToggleTinyPrefab;
        public UIDropdown DropdownPrefab;
        public UITextMeshDropdown TextMeshDropdownPrefab;
        public UITransform DividerPrefab;
        public UIImage ImagePrefab;
        public UITransform HorizontalLayoutPrefab;
        public UITransform VerticalLayoutPrefab;
        public UIListView ListViewPrefab;
        public UIKeyBinding KeyBindingPrefab;

        public void Install(DiContainer Container, object identifier = null)
        {
            // The factory bindings stay inside this subcontainer; only the resolved collection is
            // bound in the parent.
            var subcontainer = Container.CreateSubContainer();

            // WhenInjectedInto makes this binding match only when MenuFactoryCollection is being
            // injected, so other consumers of the factory type in this subcontainer do not receive
            // it.
            subcontainer.BindFactory<IUIText, UITextFactory>()
                .To<UIText>()
                .FromComponentInNewPrefab(TextPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            subcontainer.BindFactory<IUITextMesh, UITextMeshFactory>()
                .To<UITextMesh>()
                .FromComponentInNewPrefab(TextMeshPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            subcontainer.BindFactory<IUIInputField, UIInputFieldFactory>()
                .To<UIInputField>()
                .FromComponentInNewPrefab(InputFieldPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            subcontainer.BindFactory<IUITextMeshInputField, UITextMeshInputFieldFactory>()
                .To<UITextMeshInputField>()
                .FromComponentInNewPrefab(TextMeshInputFieldPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            subcontainer.BindFactory<IUITimeInputField, UITimeInputFieldFactory>()
                .To<UITimeInputField>()
                .FromComponentInNewPrefab(TimeInputFieldPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            subcontainer.BindFactory<IUIButton, UIButtonFactory>()
                .To<UIButton>()
                .FromComponentInNewPrefab(ButtonPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            // Same factory type as the binding above, told apart only by the "clean" id: an
            // injection point asking for that id gets the CleanButton prefab, and one with no id
            // gets the plain button prefab.
            subcontainer.BindFactory<IUIButton, UIButtonFactory>()
                .WithId("clean")
                .To<UIButton>()
                .FromComponentInNewPrefab(CleanButton)
                .WhenInjectedInto<MenuFactoryCollection>();

            subcontainer.BindFactory<IUISlider, UISliderFactory>()
                .To<UISlider>()
                .FromComponentInNewPrefab(SliderPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            subcontainer.BindFactory<IUIToggle, UIToggleFactory>()
                .To<UIToggle>()
                .FromComponentInNewPrefab(TogglePrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            // Same pattern as the buttons: the "tiny" id selects ToggleTinyPrefab and the id-less
            // binding selects TogglePrefab.
            subcontainer.BindFactory<IUIToggle, UIToggleFactory>()
                .WithId("tiny")
                .To<UIToggle>()
                .FromComponentInNewPrefab(ToggleTinyPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            subcontainer.BindFactory<IUIDropdown, UIDropdownFactory>()
                .To<UIDropdown>()
                .FromComponentInNewPrefab(DropdownPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            subcontainer.BindFactory<IUITextMeshDropdown, UITextMeshDropdownFactory>()
                .To<UITextMeshDropdown>()
                .FromComponentInNewPrefab(TextMeshDropdownPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            // UITransformFactory is bound three times, under the ids divider, horizontalLayout and
            // verticalLayout, with no binding that lacks an id, so an injection of this factory
            // has to name one of them.
            subcontainer.BindFactory<IUITransform, UITransformFactory>()
                .WithId("divider")
                .To<IUITransform>()
                .FromComponentInNewPrefab(DividerPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            subcontainer.BindFactory<IUIImage, UIImageFactory>()
                .To<UIImage>()
                .FromComponentInNewPrefab(ImagePrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            subcontainer.BindFactory<IUITransform, UITransformFactory>()
                .WithId("horizontalLayout")
                .To<IUITransform>()
                .FromComponentInNewPrefab(HorizontalLayoutPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            subcontainer.BindFactory<IUITransform, UITransformFactory >()
                .WithId("verticalLayout")
                .To<IUITransform>()
                .FromComponentInNewPrefab(VerticalLayoutPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            subcontainer.BindFactory<IUIListView, UIListViewFactory>()
                .To<UIListView>()
                .FromComponentInNewPrefab(ListViewPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            subcontainer.BindFactory<IUIKeyBinding, UIKeyBindingFactory>()
                .To<UIKeyBinding>()
                .FromComponentInNewPrefab(KeyBindingPrefab)
                .WhenInjectedInto<MenuFactoryCollection>();

            // AsSingle means a single MenuFactoryCollection serves every interface it implements,
            // so either resolve below yields that same object.
            subcontainer.BindInterfacesTo<MenuFactoryCollection>().AsSingle();

            if (identifier == null)
            {
                var factoryCollection = subcontainer.Resolve<IMenuFactoryCollection>();
                // FromInstance hands the object already built in the subcontainer to the parent. A
                // second install without an identifier would add a second IMenuFactoryCollection
                // binding to the same parent.
                Container.Bind<IMenuFactoryCollection>().FromInstance(factoryCollection).AsSingle();
            }
            else
            {
                var factoryCollection = subcontainer.Resolve<IConcreteMenuFactoryCollection>();
                // The identifier is used both as the binding id and as the concrete id for
                // AsCached, so each identifier keeps its own cached instance.
                Container.Bind<IConcreteMenuFactoryCollection>().WithId(identifier).FromInstance(factoryCollection).AsCached().WithConcreteId(identifier);
            }
        }
    }
}
