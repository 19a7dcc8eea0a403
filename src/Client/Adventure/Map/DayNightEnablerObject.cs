/*
 * Stores an on/off flag that DayNightEnabler sets, and in Fade mode eases an attached Light's
 * intensity and SpriteRenderer's colour toward either their starting values or zero. Awake
 * captures the starting intensity and colour as the fade-in targets, but only in Fade mode. In
 * EnableDisable mode Update therefore does nothing, and the flag is just stored. Each write to
 * IsEnabled restarts a delay timer, and fading waits until that timer runs out; it also starts or
 * stops an attached particle system.
 */
using UnityEngine;

namespace SongsOfConquest.Client.Adventure.Map
{
    public class DayNightEnablerObject : MonoBehaviour
    {
        public float FadeSpeed = 1f;
        /// <summary>
        /// Fade-in target colour, taken from the sprite in Awake.
        /// </summary>
        Color _color = Color.clear;
        /// <summary>
        /// The sprite's colour with zero alpha, used as the fade-out target so the RGB stays
        /// unchanged while fading.
        /// </summary>
        Color _clearColor = Color.clear;

        public Modes Mode;
        private bool _isEnabled;
        public float FadeDelay;

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                // Every assignment restarts the delay, even when the value does not change.
                _timer = FadeDelay;

                if (_particleSystem != null)
                {
                    if (_isEnabled)
                    {
                        _particleSystem.Play(true);
                    }
                    else
                    {
                        // StopEmitting halts new particles but lets the ones already alive finish.
                        _particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                    }
                }
            }
        }

        public enum Modes
        {
            EnableDisable,
            Fade
        }

        private Light _light;
        /// <summary>
        /// Intensity captured in Awake, used as the fade-in target.
        /// </summary>
        private float _lightIntensity;

        private SpriteRenderer _sprite;
        private ParticleSystem _particleSystem;
        /// <summary>
        /// Seconds left before fading starts. It counts down every frame and keeps going below zero
        /// until IsEnabled is assigned again.
        /// </summary>
        private float _timer;

        private void Awake()
        {
            if (Mode == Modes.Fade)
            {
                _light = GetComponent<Light>();

                if (_light != null)
                {
                    _lightIntensity = _light.intensity;
                }

                _sprite = GetComponent<SpriteRenderer>();

                if (_sprite != null)
                {
                    _color = _sprite.color;
                    _clearColor = new Color(_color.r, _color.g, _color.b, 0f);
                }

                _particleSystem = GetComponent<ParticleSystem>();
            }
        }

        private void Update()
        {
            if (Mode == Modes.Fade)
            {
                if (_light != null || _sprite != null)
                {
                    _timer -= Time.deltaTime;

                    if (_timer <= 0f)
                    {
                        if (_light != null)
                        {
                            // Moving a fraction of the remaining gap each frame gives an easing
                            // curve that slows near the target. For example, at 60 fps with
                            // FadeSpeed 1, each frame covers about 1/60 of what is left; a factor
                            // above 1 is clamped by Lerp, so the value snaps to the target.
                            _light.intensity = Mathf.Lerp(_light.intensity, IsEnabled ? _lightIntensity : 0f, Time.deltaTime * FadeSpeed);
                        }

                        if (_sprite != null)
                        {
                            _sprite.color = Color.Lerp(_sprite.color, IsEnabled ? _color : _clearColor, Time.deltaTime * FadeSpeed);
                        }
                    }
                }
            }
        }
    }
}
