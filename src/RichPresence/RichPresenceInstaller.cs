/*
 * Registers RichPresenceManager as one shared instance, bound to its own type and to each
 * interface it implements.
 */
using Fennelia.Grid.Geometry;
using Zenject;

namespace SongsOfConquest.RichPresence
{
    public class RichPresenceInstaller : Installer<RichPresenceInstaller>
    {
        public override void InstallBindings()
        {
            Container.BindInterfacesAndSelfTo<RichPresenceManager>().AsSingle();
        }   
    }
}
