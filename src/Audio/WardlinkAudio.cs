/*
 * Plays the mod's 2D sounds on one AudioSource, kept on a hidden GameObject across scenes and made
 * on first use. No sound asset ships with the mod, so PingChime is made once in code: a short mono
 * clip of silence that holds the chime's place.
 */
#nullable enable

using UnityEngine;

namespace StonewardsWardlink.Audio
{
    public static class WardlinkAudio
    {
        private static AudioSource? _source;
        private static AudioClip? _pingChime;

        public static AudioClip PingChime
        {
            get
            {
                if (_pingChime == null)
                {
                    // A quarter of a second at 44.1 kHz, left silent.
                    _pingChime = AudioClip.Create("Wardlink_PingChime", 11025, 1, 44100, false);
                    _pingChime.hideFlags = HideFlags.HideAndDontSave;
                }

                return _pingChime;
            }
        }

        /// <summary>Plays the clip without position (spatialBlend 0) at the given volume and pitch.</summary>
        public static void Play2D(AudioClip clip, float volume, float pitch)
        {
            if (_source == null)
            {
                var go = new GameObject("Wardlink_Audio") { hideFlags = HideFlags.HideAndDontSave };
                Object.DontDestroyOnLoad(go);
                _source = go.AddComponent<AudioSource>();
                _source.spatialBlend = 0f;
            }

            _source.pitch = pitch;
            _source.PlayOneShot(clip, volume);
        }
    }
}
