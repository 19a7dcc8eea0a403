// Stand-in for Zenject's installers: plain, MonoBehaviour and ScriptableObject classes whose InstallBindings adds bindings to an injected container.
using System;
using UnityEngine;

namespace Zenject
{
    public abstract class InstallerBase : IInstaller
    {
        [Inject] private DiContainer container = null;

        protected DiContainer Container => container;

        public abstract void InstallBindings();
    }

    public abstract class Installer : InstallerBase
    {
    }

    public abstract class Installer<TDerived> : Installer where TDerived : Installer<TDerived>
    {
        public static void Install(DiContainer container)
        {
            container.Instantiate<TDerived>().InstallBindings();
        }
    }

    public class MonoInstallerBase : MonoBehaviour, IInstaller
    {
        [Inject] protected DiContainer Container { get; set; }

        public virtual void InstallBindings()
        {
            throw new NotImplementedException("Installer '" + GetType().Name + "' does not override InstallBindings.");
        }
    }

    public class MonoInstaller : MonoInstallerBase
    {
    }

    /// <summary>
    /// Empty here, as is ScriptableObjectInstaller&lt;TDerived&gt; below: Zenject gives both
    /// generic installers static InstallFromResource methods, which this stub lacks.
    /// </summary>
    public class MonoInstaller<TDerived> : MonoInstaller where TDerived : MonoInstaller<TDerived>
    {
    }

    public class ScriptableObjectInstallerBase : ScriptableObject, IInstaller
    {
        [Inject] private DiContainer container = null;

        protected DiContainer Container => container;

        public virtual void InstallBindings()
        {
            throw new NotImplementedException("Installer '" + GetType().Name + "' does not override InstallBindings.");
        }
    }

    public class ScriptableObjectInstaller : ScriptableObjectInstallerBase
    {
    }

    public class ScriptableObjectInstaller<TDerived> : ScriptableObjectInstaller where TDerived : ScriptableObjectInstaller<TDerived>
    {
    }
}
