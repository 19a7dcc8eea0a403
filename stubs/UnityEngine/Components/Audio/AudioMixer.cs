// Stand-in for the engine's AudioMixer: exposed parameters are named floats kept in memory; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        // Every name is treated as an exposed parameter.
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        // False for a parameter that was never set.
        public bool GetFloat(string name, out float value)
        {
            return parameters.TryGetValue(name, out value);
        }
    }
}
