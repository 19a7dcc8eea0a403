/*
 * Thunder and lightning that follow the camera. On each frame two timers count down, scaled by the
 * thunder intensity _value. When a timer expires, it fires a thunder or lightning event and resets
 * to a random 0.75 to 1.5 times the configured delay. Thunder picks light, medium or heavy by
 * weighted chance curves. Each event posts a sound and may shake the camera. Trailer input can
 * also fire lightning by hand.
 */
using System;
using Fennelia.AtmosphereNS;
using Fennelia.Sound;
using MoreMountains.Feedbacks;
using SongsOfConquest.Client.InputManagement;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.AtmosphereNS
{
	public class ThunderWeatherEffect : MonoBehaviour
	{
		[InjectOptional] private ISoundManager _soundManager;
		[InjectOptional] private IInputManager _inputManager;
		[InjectOptional] private ICameraController _cameraController;

		[SerializeField] private AtmosphereSettings _atmosphereSettings;

		[SerializeField] private ParticleSystem _lightLightningParticleSystem;
		[SerializeField] private ParticleSystem _heavyLightningParticleSystem;

		private AtmosphereSettings.ThunderSettings settings => _atmosphereSettings.thunder;
		
		private float _value;

		private float _thunderTimer;
		private float _lightningTimer;

		private void OnEnable()
		{
			Atmosphere.onThunderChanged += HandleChange;
			HandleChange();
			
			// These callbacks are removed together in OnDisable through Unregister(this).
			_inputManager?.AddInputCallback(InputLevel.Level13_Trailer, InputActions.Trailer.Lighting_Heavy, DoLightingHeavy);
			_inputManager?.AddInputCallback(InputLevel.Level13_Trailer, InputActions.Trailer.Lighting_Light, DoLightingLight);
		}

		private void OnDisable()
		{
			Atmosphere.onThunderChanged -= HandleChange;
			_inputManager?.Unregister(this);
		}

		private void HandleChange()
		{
			_value = settings.curve.Evaluate(Atmosphere.thunder);
		}

		private void Update()
		{
			// Scaling by _value makes strikes more frequent as intensity rises. At _value 0 the
			// timers stay at 0, which is not below 0, so nothing fires.
			_thunderTimer -= Time.deltaTime * _value;
			if (_thunderTimer < 0)
			{
				DoThunder();
				_thunderTimer = RandomTimer(settings.thunderDelay);
			}

			_lightningTimer -= Time.deltaTime * _value;
			if (_lightningTimer < 0)
			{
				DoLightning();
				_lightningTimer = RandomTimer(settings.lightningDelay);
			}
		}

		private static float RandomTimer(float multiplier)
		{
			// For example, a delay of 10 gives a timer of 7.5 to 15.
			return UnityEngine.Random.Range(0.75f, 1.5f) * multiplier;
		}

		private void LateUpdate()
		{
			if (_cameraController == null)
			{
				return;
			}
			transform.position = _cameraController.Position;
		}

		private void DoThunder()
		{
			//Normalize
			float light = settings.lightThunder.chanceCurve.Evaluate(_value);
			// The chances are made cumulative. With 0.2, 0.3 and 0.5, the bounds are 0.2, 0.5 and
			// 1.0, so rnd below 0.2 picks light, below 0.5 picks medium, and anything else picks
			// heavy. If all three are 0, rnd is 0 and the heavy branch runs.
			float medium = light + settings.mediumThunder.chanceCurve.Evaluate(_value);
			float heavy = medium + settings.heavyThunder.chanceCurve.Evaluate(_value);

			//Make random
			float rnd = UnityEngine.Random.Range(0, heavy);

			if (rnd < light)
			{
				_soundManager?.PostEvent("Weather_ThunderLight");
				ShakeCamera(settings.lightThunder);
				return;
			}

			if (rnd < medium)
			{
				_soundManager?.PostEvent("Weather_ThunderMedium");
				ShakeCamera(settings.mediumThunder);
				return;
			}
			
			_soundManager?.PostEvent("Weather_ThunderHeavy");
			ShakeCamera(settings.heavyThunder);
		}

		private void DoLightning()
		{
			//Normalize
			float light = settings.lightLightning.chanceCurve.Evaluate(_value);
			float heavy = settings.HeavyLightning.chanceCurve.Evaluate(_value);
			// Lightning happens only when the two chance values sum to at least 1. The split is
			// then a fixed 75% light and 25% heavy, whatever the curves return.
			if (light + heavy < 1)
			{
				return;
			}
			
			if (UnityEngine.Random.value < 0.75f)
			{
				DoLightingLight();
				return;
			}
			
			DoLightingHeavy();
		}

		private void DoLightingLight()
		{
			if(_lightLightningParticleSystem != null)
				_lightLightningParticleSystem.Emit(1);
			_soundManager?.PostEvent("Weather_LightningLight");
			ShakeCamera(settings.lightLightning);
		}

		private void DoLightingHeavy()
		{
			if(_heavyLightningParticleSystem != null)
				_heavyLightningParticleSystem.Emit(1);
			_soundManager?.PostEvent("Weather_LightningHeavy");
			ShakeCamera(settings.HeavyLightning);
		}

		private void ShakeCamera(AtmosphereSettings.ThunderSettings.ThunderEntry entry)
		{
			// Zero or negative amplitude skips the shake, so an entry can give sound only.
			if (entry.amplitude <= 0)
			{
				return;
			}
			
			MMCameraShakeEvent.Trigger(entry.duration, entry.amplitude, entry.frequency, 0);
		}
	}
}
