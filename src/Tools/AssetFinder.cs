/*
 * Exposes a serialized list of Unity objects, with a type-name string, through GetAll.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SongsOfConquest.Tools
{
    public class AssetFinder : MonoBehaviour, IAssetFinder
    {
        public string TypeName;
        public List<Object> All;

        public List<Object> GetAll()
        {
            return All;
        }
    }
}
