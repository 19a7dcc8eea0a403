using System.Linq;
using SongsOfConquest.Common.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Lookup over all loading screen definitions.
    /// </summary>
    [CreateAssetMenu(fileName = "LoadingScreenManifest", menuName = "Commanders/Loading/LoadingScreenManifest")]
    public class LoadingScreenManifest : AbstractManifest<LoadingScreenDefinition>
    {
        /// <summary>
        /// Each call returns a new array copy.
        /// </summary>
        public LoadingScreenDefinition[] All => _objects.ToArray();

        /// <summary>
        /// Null when no definition has the id, as the loading screen expects; more than one throws.
        /// </summary>
        public LoadingScreenDefinition Get(ushort Id) => _objects.SingleOrDefault(x => x.Id == Id);

        protected override string StripNameForEnum(string enumName)
        {
            // Removes "LoadingScreen" anywhere in the asset name, not just as a prefix or suffix.
            return enumName.Replace("LoadingScreen", string.Empty);
        }
    }
}
