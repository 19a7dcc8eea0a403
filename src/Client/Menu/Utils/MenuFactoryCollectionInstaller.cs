/*
 * ScriptableObject installer, created from the asset menu, that passes its container to the
 * assigned settings asset, which makes all the menu factory bindings.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu.Utils
{
    [CreateAssetMenu(fileName = "Menu Factory Collection", menuName = "Commanders/Installers/Menu Factory Collection")]
    public class MenuFactoryCollectionInstaller : ScriptableObjectInstaller<MenuFactoryCollectionInstaller>
    {
        public MenuFactoryCollectionSettings Settings;

        public override void InstallBindings()
        {
            Settings.Install(Container);
        }
    }
}
