using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Finds the installers that menu objects carry in the hierarchy, so a menu installer can
    /// install them into its own container.
    /// </summary>
    public static class MenuContext
    {
        /// <summary>
        /// Adds the MonoInstallers of root's descendants to results, depth first in sibling order.
        /// With stopIfContextIsFound, a child holding a Context is skipped with everything below
        /// it, since that context installs its own installers.
        /// </summary>
        public static void FindMonoInstallersRecursively(List<MonoInstaller> results, Transform root, bool stopIfContextIsFound)
        {
            foreach (Transform child in root)
            {
                if (stopIfContextIsFound && child.GetComponent<Context>() != null)
                {
                    continue;
                }
                results.AddRange(child.GetComponents<MonoInstaller>());
                FindMonoInstallersRecursively(results, child, stopIfContextIsFound);
            }
        }
    }
}
