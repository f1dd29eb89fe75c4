/*
 * Holds a global game time scale and a paused flag in static fields. GetDeltaTime multiplies
 * Unity's frame delta by the scale, which reads as 0 while paused; callers asking for sound get
 * the set scale even when paused.
 */
using UnityEngine;
using BrareLix.Tools;

namespace BrareLix.Core
{
    public static class TimedGameObject
    {
        public static void SetTimeScale (float pTimeScale)
        {
            _timeScale = pTimeScale;
        }

        public static float GetTimeScale (bool pIsForSound = false)
        {
            if (pIsForSound) return _timeScale;
            // Example: scale 2 and a 0.016 s frame give 0.032 s while playing and 0 while paused.
            return _isPlaying ? _timeScale : 0;
        }

        public static float GetDeltaTime()
        {
            return Time.deltaTime * GetTimeScale();
        }

        public static void Pause ()
        {
            _isPlaying = false;
        }

        public static void Resume ()
        {
            _isPlaying = true;
        }

        public static bool GetIsPlaying()
        {
            return _isPlaying;
        }

        private static float _timeScale = 1;
        private static bool _isPlaying = true;
    }
}
