/*
 * A settings asset that, when installed, binds itself as the single INeutralArmySettings, so every
 * class that asks for that interface gets this asset.
 */
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Adventure.Commander
{
    [CreateAssetMenu(fileName = "NeutralArmySettings", menuName = "Commanders/Installers/NeutralArmySettings")]
    public class NeutralArmySettings : ScriptableObjectInstaller<NeutralArmySettings>, INeutralArmySettings
    {
        public override void InstallBindings()
        {
            Container.Bind<INeutralArmySettings>().FromInstance(this).AsSingle();
        }
    }
}
