/*
 * Sets up the container for the battle name display. It binds a pool of name views created from a
 * prefab under a parent transform, and this object's Canvas. Only BattleNameViewer receives those
 * two bindings, and BattleNameViewer itself is bound as a single, eagerly created instance.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Battle
{
    public class BattleNameViewerInstaller : MonoInstaller<BattleNameViewerInstaller>
    {
        [SerializeField] private GameObject _entryPrefab;
        [SerializeField] private Transform _parentTransform;
        
        public override void InstallBindings()
        {
            Container.BindMemoryPoolCustomInterface<INameView, UIPool<INameView>, IUIPool<INameView>>(false)
                .FromComponentInNewPrefab(_entryPrefab)
                .UnderTransform(_parentTransform)
                .WhenInjectedInto<BattleNameViewer>()
                .NonLazy();

            Container.Bind<Canvas>().FromInstance(GetComponent<Canvas>()).AsSingle().WhenInjectedInto<BattleNameViewer>();
            
            Container.BindInterfacesAndSelfTo<BattleNameViewer>()
                .AsSingle()
                .NonLazy();
        }
    }
}
