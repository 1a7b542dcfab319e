// Stand-in for UnityEngine.Audio's AudioMixer: keeps its exposed float parameters; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public AudioMixer()
        {
        }

        public AudioMixer(string name) => this.name = name;

        /// <summary>Sets an exposed parameter (every name counts as exposed here) and gives true.</summary>
        public bool SetFloat(string name, float value)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            _floats[name] = value;
            return true;
        }

        /// <summary>The value last set for the parameter; false (and 0) when it was never set.</summary>
        public bool GetFloat(string name, out float value)
        {
            if (name != null && _floats.TryGetValue(name, out value))
            {
                return true;
            }

            value = 0f;
            return false;
        }

        public bool ClearFloat(string name) => name != null && _floats.Remove(name);
    }
}
