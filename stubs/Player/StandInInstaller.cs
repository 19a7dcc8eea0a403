// Stand-in for the game's own project installers: binds the stand-ins of the platforms and of the game's other layers.
using Zenject;

namespace Player
{
    public class StandInInstaller : Installer<StandInInstaller>
    {
        public override void InstallBindings()
        {
        }
    }
}
