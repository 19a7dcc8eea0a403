/*
 * Wind particles that follow the camera and drive the WindZone. HandleChange runs on wind changes
 * and on client settings changes. It maps wind through the settings curve, then sets windMain, the
 * sound parameter and the emission. LateUpdate works as in the rain effect: every 0.5 seconds,
 * when the ground distance has moved by more than 0.1, it resizes the emitter to the camera rect
 * and recomputes the maximum emission.
 */
using System;
using Fennelia.AtmosphereNS;
using Fennelia.Sound;
using SongsOfConquest.Client.Settings;
using Unity.Mathematics;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.AtmosphereNS
{
	public class WindWeatherEffect : MonoBehaviour
	{
		[InjectOptional] private ISoundManager _soundManager;
		/// <summary>
		/// Subscribing to settings changes lets toggling the debug wind flag take effect at once,
		/// through UpdateEmission.
		/// </summary>
		[InjectOptional] private IClientSettings _clientSettings;
		[InjectOptional] private ICameraController _cameraController;

		[SerializeField] private AtmosphereSettings _atmosphereSettings;
		[SerializeField] private WindZone _windZone;
		[SerializeField] private ParticleSystem _particleSystem;

		private float _maxEmission;
		private float _lastCameraDistance;
		private float _shapeUpdateTimer;

		private AtmosphereSettings.WindSettings settings => _atmosphereSettings.wind;

		private void OnEnable()
		{
			Atmosphere.onWindChanged += HandleChange;
			if (_clientSettings != null)
			{
				_clientSettings.OnSettingsChanged += HandleChange;
			}
			
			HandleChange();
		}

		private void OnDisable()
		{
			Atmosphere.onWindChanged -= HandleChange;
			if (_clientSettings != null)
			{
				_clientSettings.OnSettingsChanged -= HandleChange;
			}
		}

		private void LateUpdate()
		{
			if (_cameraController == null)
			{
				return;
			}
			
			transform.position = _cameraController.Position;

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
					// Twice the camera rect, with no extra depth. A 10 by 6 rect gives 20 by 12.
					shapeModule.scale = new Vector3(cameraRect.width * 2, shapeModule.scale.y, cameraRect.height * 2);

					//Setup emission
					_maxEmission = cameraRect.width * cameraRect.height * settings.maxEmissionPerTile;
					UpdateEmission(settings.curve.Evaluate(Atmosphere.wind));

					_lastCameraDistance = distance;
				}

				_shapeUpdateTimer = 0.5f;
			}
		}

		private void HandleChange()
		{
			float value = settings.curve.Evaluate(Atmosphere.wind);
			// The WindZone gets the curve-mapped value, not the raw Atmosphere.wind.
			_windZone.windMain = value;
			_soundManager?.SetRTCPValue("Weather_Wind", value);
			UpdateEmission(value);
		}

		private void UpdateEmission(float value)
		{
			// This uses _maxEmission, which is 0 until the first resize in LateUpdate, so the rate
			// is 0 before then.
			float emission = math.lerp(0, _maxEmission, value);

			var emissionModule = _particleSystem.emission;
			emissionModule.rateOverTime = emission;

			bool wantEmission = true;
			if (_clientSettings != null && _clientSettings.Debug.DisableWindEffects)
			{
				wantEmission = false;
			}
			
			if (!wantEmission)
			{
				// With the debug flag set, the particle system is stopped and its particles
				// cleared at once, unlike the low-emission path, which lets them finish.
				_particleSystem.Stop(true);
				_particleSystem.Clear();
				return;
			}
			
			if (emission < 0.01f)
			{
				if (_particleSystem.isPlaying)
				{
					_particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
				}
			}
			else
			{
				if (!_particleSystem.isPlaying)
				{
					_particleSystem.Play(true);
				}
			}
		}
	}
}
