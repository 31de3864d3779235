// Stand-in for UnityEngine.Audio (AudioModule mixer API): a mixer keeps the float of each parameter name set on it;
// FindMatchingGroups hands out one group per path, owned by that mixer.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		AudioMixer() { }
		readonly Dictionary<string, float> values = new Dictionary<string, float>();
		readonly Dictionary<string, AudioMixerGroup> groups = new Dictionary<string, AudioMixerGroup>();

		public bool SetFloat(string name, float value) { values[name] = value; return true; }
		public bool GetFloat(string name, out float value) { values.TryGetValue(name, out value); return true; }

		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			if (!groups.TryGetValue(subPath, out var g)) groups[subPath] = g = new AudioMixerGroup(this) { name = subPath };
			return new[] { g };
		}
	}

	public class AudioMixerGroup : Object
	{
		AudioMixerGroup() { }
		internal AudioMixerGroup(AudioMixer mixer) { audioMixer = mixer; }
		public AudioMixer audioMixer { get; private set; }
	}
}
