/*
 * Binds NPCManager to all its interfaces as a single instance, passing this object's world
 * position and _maxDistanceFromOrigin as constructor arguments. NonLazy creates the manager at
 * install time.
 */
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.NPC
{
    public class NPCInstaller : MonoInstaller<NPCInstaller>
    {
        [SerializeField]
        private float _maxDistanceFromOrigin;

        public override void InstallBindings()
        {
            float3 position = new float3(transform.position.x, transform.position.y, transform.position.z);

            Container.BindInterfacesTo<NPCManager>()
                .AsSingle()
                .WithArguments(position, _maxDistanceFromOrigin)
                .NonLazy();
        }
    }
}
