// Stand-in for Zenject's ZenjectBinding: a scene object's component that binds the listed components of the scene into its scene context (by their interfaces and their own type, as the scenes' bindings are set).
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public class ZenjectBinding : MonoBehaviour
    {
        [SerializeField] private Component[] _components = new Component[0];

        internal void Install(DiContainer container)
        {
            foreach (Component component in _components.Where(x => x != null))
            {
                container.Bind(component.GetType().GetInterfaces().Append(component.GetType()).ToArray()).FromInstance(component);
            }
        }
    }
}
