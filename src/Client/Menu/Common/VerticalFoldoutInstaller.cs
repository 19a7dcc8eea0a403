/*
 * Binds this object's UITransform as the transform that only VerticalFoldout receives, and creates
 * one VerticalFoldout eagerly, bound under its interfaces as well so it is ticked each frame.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Common
{
    [RequireComponent(typeof(UITransform))]
    public class VerticalFoldoutInstaller : MonoInstaller<VerticalFoldoutInstaller>
    {
        public override void InstallBindings()
        {
            UITransform uiTransform = GetComponent<UITransform>();

            this.Container.Bind<IUITransform>().FromInstance(uiTransform).WhenInjectedInto<VerticalFoldout>();
            this.Container.BindInterfacesAndSelfTo<VerticalFoldout>().AsSingle().NonLazy();
        }
    }
}
