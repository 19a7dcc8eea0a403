// Stand-in for the engine's LayerMask: layer names mapped to indices 0..31, unknown names take the next free slot.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] _names = CreateBuiltInNames();
        private static readonly Dictionary<string, int> _indices = new Dictionary<string, int>();

        private int _mask;

        public int value => _mask;

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask._mask = intVal;
            return mask;
        }

        private static string[] CreateBuiltInNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        // Returns -1 for an empty name or when all 32 layers are taken.
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (_indices)
            {
                if (_indices.Count == 0)
                {
                    for (int i = 0; i < _names.Length; i++)
                    {
                        if (_names[i] != null)
                        {
                            _indices[_names[i]] = i;
                        }
                    }
                }
                if (_indices.TryGetValue(layerName, out int index))
                {
                    return index;
                }
                // Unlike Unity, where NameToLayer gives -1 for a name not set up as a layer, this
                // stub registers an unknown name in the first free layer from 8 upwards.
                for (int i = 8; i < _names.Length; i++)
                {
                    if (_names[i] == null)
                    {
                        _names[i] = layerName;
                        _indices[layerName] = i;
                        return i;
                    }
                }
                return -1;
            }
        }
    }
}
