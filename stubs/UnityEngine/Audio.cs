// Stand-in for the Unity engine's audio (AudioSource, AudioClip, AudioListener, UnityEngine.Audio's
// AudioMixer): silent. A source "plays" for its clip's length (for ever when looping).
using System;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Linear = 1 }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] float _playedAt = float.NaN;
        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool loop { get; set; }
        public float pitch { get; set; } = 1f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public bool isPlaying { get { return clip != null && !float.IsNaN(_playedAt) && (loop || Time.time < _playedAt + clip.length); } }
        public void Play() { _playedAt = Time.time; }
        public void Stop() { _playedAt = float.NaN; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    /// <summary>Loaded from an asset file that lists its group names, one a line.</summary>
    public class AudioMixer : Object
    {
        readonly AudioMixerGroup[] _groups;
        internal AudioMixer(string[] groupNames) { _groups = groupNames.Select(n => new AudioMixerGroup { name = n.Trim() }).Where(g => g.name.Length > 0).ToArray(); }
        public AudioMixerGroup[] FindMatchingGroups(string subPath) { return _groups.Where(g => g.name.Contains(subPath)).ToArray(); }
    }
}
