/*
 * Zenject MonoInstaller base whose sealed InstallBindings only calls Install, which does nothing
 * unless overridden; subclasses must also supply two parameterless hooks.
 */
using Zenject;

namespace SongsOfConquest.Client.Menu.Utils
{
    public abstract class AbstractDebugMonoInstaller : MonoInstaller<AbstractDebugMonoInstaller>
    {
        public abstract void InstallIfInitialScene();
        public abstract void InstallIfUnityEditor();

        public sealed override void InstallBindings()
        {
            Install();
        }

        public virtual void Install()
        {

        }
    }
}
