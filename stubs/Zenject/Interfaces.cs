// Stand-in for Zenject's lifecycle and installer interfaces: what a context's kernel calls and what installers implement.
namespace Zenject
{
    public interface IInitializable
    {
        void Initialize();
    }

    public interface ITickable
    {
        void Tick();
    }

    public interface ILateTickable
    {
        void LateTick();
    }

    public interface IFixedTickable
    {
        void FixedTick();
    }

    public interface ILateDisposable
    {
        void LateDispose();
    }

    public interface IInstaller
    {
        void InstallBindings();
    }
}
