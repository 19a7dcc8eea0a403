/*
 * Unity asset that installs the path renderer for either adventure or battle scenes. It creates an
 * empty GridInstance object and binds that transform and the matching serialized settings so that
 * only the chosen renderer receives them. It then binds that renderer as a single instance under
 * its interfaces.
 */
namespace SongsOfConquest.Client.Path
{
    using System;
    using UnityEngine;
    using Zenject;
    using UnityEngine.Serialization;
    using Grid;

    [CreateAssetMenu(fileName = "LinePathInstaller", menuName = "Installers/LinePathInstaller")]
    public class LinePathInstaller : ScriptableObjectInstaller<LinePathInstaller>
    {
        [Serializable]
        public enum LinePathType
        {
            Adventure,
            Battle
        }

        [SerializeField] private LinePathType _pathType;

        /// <summary>
        /// FormerlySerializedAs keeps values stored under the field's previous name when existing
        /// assets load.
        /// </summary>
        [FormerlySerializedAs("_linePathSettings")]         [SerializeField] private AdventureLinePathRenderer.Settings _adventureLinePathSettings;
        [SerializeField] private SongsOfConquest.Client.Path.BattleLinePathRenderer.Settings _battleLinePathSettings;

        public override void InstallBindings()
        {
            // Created for both path types and injected into the chosen renderer as its parent
            // transform.
            var parentTransform = Container
                .CreateEmptyGameObject("GridInstance")
                .transform;

            switch (_pathType)
            {
                case LinePathType.Adventure:

                    Container.Bind<Transform>()
                        .FromInstance(parentTransform)
                        .AsSingle()
                        .WhenInjectedInto<AdventureLinePathRenderer>();

                    Container.Bind<AdventureLinePathRenderer.Settings>()
                        .FromInstance(_adventureLinePathSettings)
                        .AsSingle()
                        .WhenInjectedInto<AdventureLinePathRenderer>();

                    // Bound only to its interfaces, so consumers resolve it through them rather
                    // than by concrete type; without NonLazy, it is created on first request.
                    Container.BindInterfacesTo<AdventureLinePathRenderer>()
                        .AsSingle();

                    break;
                case LinePathType.Battle:
                    Container.Bind<Transform>()
                        .FromInstance(parentTransform)
                        .AsSingle()
                        .WhenInjectedInto<BattleLinePathRenderer>();

                    Container.Bind<BattleLinePathRenderer.Settings>()
                        .FromInstance(_battleLinePathSettings)
                        .AsSingle()
                        .WhenInjectedInto<BattleLinePathRenderer>();

                    // BattleLinePathRenderer implements IDisposable, so this binding also lets the
                    // container call its Dispose.
                    Container.BindInterfacesTo<BattleLinePathRenderer>()
                        .AsSingle();
                    break;
                default:
                    // An unrecognized enum value stops installation and reports the value in the
                    // message.
                    throw new InvalidOperationException($"_pathType:{_pathType} is not supported. Code is needed!");
            }
        }
    }
}
