/*
 * Binds a pool of INameView entries, created from the serialized prefab under the given parent,
 * and the Canvas on this object, both only for AdventureNameViewer. It then binds
 * AdventureNameViewer as a non-lazy singleton under its interfaces and its own type.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
    public class AdventureNameViewerInstaller : MonoInstaller<AdventureNameViewerInstaller>
    {
        [SerializeField] private GameObject _entryPrefab;
        [SerializeField] private Transform _parentTransform;
        
        public override void InstallBindings()
        {
            Container.BindMemoryPoolCustomInterface<INameView, UIPool<INameView>, IUIPool<INameView>>().FromComponentInNewPrefab(_entryPrefab)
                .UnderTransform(_parentTransform)
                .WhenInjectedInto<AdventureNameViewer>().NonLazy();

            Container.Bind<Canvas>().FromInstance(GetComponent<Canvas>()).AsSingle().WhenInjectedInto<AdventureNameViewer>();

            Container.BindInterfacesAndSelfTo<AdventureNameViewer>().AsSingle().NonLazy();
        }
    }
}
