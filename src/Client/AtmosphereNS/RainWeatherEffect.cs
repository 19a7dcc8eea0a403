/*
 * Rain particles that follow the camera. LateUpdate checks the camera's ground distance every 0.5
 * seconds. When that distance has moved by more than 0.1, it rescales the rain and splash emitters
 * to the camera rect and recomputes their maximum emission. HandleChange runs on rain, wind and
 * time events. It maps rain through the settings curve to an intensity, then sets colour,
 * emission, streak length, velocity, the ambient tint, the wind offset and a sound parameter. Both
 * paths share the _maxEmission fields, so until the first rescale they are 0 and emission stays at
 * 0.
 */
using System;
using Fennelia.AtmosphereNS;
using Fennelia.Sound;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.AtmosphereNS
{
	public class RainWeatherEffect : MonoBehaviour
	{
		[Inject] private ISoundManager _soundManager;
		/// <summary>
		/// The camera controller is optional, and without it LateUpdate does nothing, so the
		/// emitters are never sized.
		/// </summary>
		[InjectOptional] private ICameraController _cameraController;
		
		[SerializeField] private AtmosphereSettings _atmosphereSettings;
		[SerializeField] private ParticleSystem _particleSystem;
		[SerializeField] private ParticleSystem _splashesParticleSystem;
	
		private ParticleSystemRenderer _particleSystemRenderer;
		private float _maxEmissionRain;
		private float _maxEmissionSplashes;
		/// <summary>
		/// Starts at 0 and the timer starts at 0, so the first LateUpdate with a ground distance
		/// over 0.1 sizes the emitters.
		/// </summary>
		private float _lastCameraDistance;
		private float _shapeUpdateTimer;
		private Vector3 _windOffset;
		private AtmosphereSettings.RainSettings settings => _atmosphereSettings.rain;

		private void LateUpdate()
		{
			if (_cameraController == null)
			{
				return;
			}
			
			transform.position = _cameraController.Position + _windOffset;

			//Only update shape every 0.5 seconds
			_shapeUpdateTimer -= Time.deltaTime;
			if (_shapeUpdateTimer <= 0)
			{
				float distance = _cameraController.GetDistanceFromGround();
				if (Math.Abs(distance - _lastCameraDistance) > 0.1f)
				{
					//First setup shape
					Rect cameraRect = _cameraController.Camera.GetRect();
					ParticleSystem.ShapeModule shapeModule = _particleSystem.shape;
					// The rain area is twice the camera rect, with 4 extra units of depth. For a
					// 10 by 6 rect that is 20 by (6 + 4) * 2 = 20.
					shapeModule.scale = new Vector3(cameraRect.width * 2, shapeModule.scale.y, (cameraRect.height + 4) * 2);

					//Setup emission
					_maxEmissionRain = cameraRect.width * cameraRect.height * settings.maxEmissionPerTile;
					UpdateEmission(_particleSystem, settings.curve.Evaluate(Atmosphere.rain), _maxEmissionRain);

					//Setup shape for splashes
					ParticleSystem.ShapeModule splashesShapeModule = _splashesParticleSystem.shape;
					// The splash area is tighter: the same 10 by 6 rect gives 11 by 12.
					splashesShapeModule.scale = new Vector3(cameraRect.width * 1.1f, splashesShapeModule.scale.y, (cameraRect.height + 4) * 1.2f);

					_maxEmissionSplashes = cameraRect.width * cameraRect.height * settings.maxEmissionPerTileForSplashes;
					UpdateEmission(_splashesParticleSystem, settings.curve.Evaluate(Atmosphere.rain), _maxEmissionSplashes);

					_lastCameraDistance = distance;
				}

				_shapeUpdateTimer = 0.5f;
			}
		}

		private void OnEnable()
		{
			_particleSystemRenderer = _particleSystem.GetComponent<ParticleSystemRenderer>();
			// Time is subscribed as well as rain and wind because the particle colour depends on
			// the time of day.
			Atmosphere.onRainChanged += HandleChange;
			Atmosphere.onWindChanged += HandleChange;
			Atmosphere.onTimeChanged += HandleChange;
			HandleChange();
		}

		private void OnDisable()
		{
			Atmosphere.onRainChanged -= HandleChange;
			Atmosphere.onWindChanged -= HandleChange;
			Atmosphere.onTimeChanged -= HandleChange;
		}

		private void HandleChange()
		{
			float value = settings.curve.Evaluate(Atmosphere.rain);
			float timeValue = _atmosphereSettings.timeBlendCurve.Evaluate(Atmosphere.time);

			UpdateMainModule(value, timeValue);

			UpdateEmission(_particleSystem, value, _maxEmissionRain);
			UpdateEmission(_splashesParticleSystem, value, _maxEmissionSplashes);

			UpdateRenderMode(value);
			UpdateVelocity(value);

			// The tint runs from white (no tint) to lightmapColorTint as its own curve of the rain
			// value rises from 0 to 1.
			Atmosphere.ambience.tintColor = math.lerp(new float3(1, 1, 1), settings.lightmapColorTint, settings.lightmapColorCurve.Evaluate(Atmosphere.rain));
			// Moves the emitter along negative x in proportion to wind, matching the sideways
			// velocity set in UpdateVelocity.
			_windOffset = Vector3.left * settings.windContribution * Atmosphere.wind * 0.8f;
			
			_soundManager?.SetRTCPValue("Weather_Rain", value);
		}

		private void UpdateMainModule(float value, float timeValue)
		{
			//Color
			ParticleSystem.MainModule mainModule = _particleSystem.main;
			Color min = Color.Lerp(settings.ColorLight1, settings.ColorHeavy1, value);
			Color max = Color.Lerp(settings.ColorLight2, settings.ColorHeavy2, value);
			// A timeValue of 0 gives the full NightTint, and 1 gives white, which leaves the rain
			// colours unchanged.
			float4 timeTint = math.lerp(settings.NightTint, new float4(1, 1, 1, 1), timeValue);
			Color timeTintColor = new Color(timeTint.x, timeTint.y, timeTint.z, timeTint.w);
			min *= timeTintColor;
			max *= timeTintColor;
			mainModule.startColor = new ParticleSystem.MinMaxGradient(min, max);
		}

		private static void UpdateEmission(ParticleSystem r, float value, float maxEmission)
		{
			if (r == null)
			{
				return;
			}

			// Linear in the curve value. For example, 0.5 with a maximum of 120 gives 60 per
			// second.
			float emission = math.lerp(0, maxEmission, value);
			
			var emissionModule = r.emission;
			emissionModule.rateOverTime = emission;

			// Below 0.01 the emitter only stops emitting, so particles already falling finish
			// their lifetime.
			if (emission < 0.01f)
			{
				if (r.isPlaying)
				{
					r.Stop(true, ParticleSystemStopBehavior.StopEmitting);
				}
			}
			else
			{
				if (!r.isPlaying)
				{
					r.Play(true);
				}
			}
		}

		private void UpdateRenderMode(float value)
		{
			if (_particleSystemRenderer == null)
			{
				return;
			}
			_particleSystemRenderer.lengthScale = math.lerp(settings.minMaxLength.x, settings.minMaxLength.y, value);
		}

		private void UpdateVelocity(float value)
		{
			var velocityModule = _particleSystem.velocityOverLifetime;
			velocityModule.x = settings.windContribution * Atmosphere.wind;
			// Negated so the particles fall, and faster as the rain value rises.
			velocityModule.y = -math.lerp(settings.minMaxSpeed.x, settings.minMaxSpeed.y, value);
		}
	}
}
