/*
 * Sets scene lighting from Atmosphere.time on every frame, in edit mode too. Awake takes the
 * night, dusk and day groups from the settings in that order and builds Catmull-Rom splines
 * through each group's colours, sun rotation and sun intensity/shadow values. Each Update maps
 * time through timeBlendCurve and samples those splines with the result. It writes the ambient
 * colours into Atmosphere.ambience, sets a global lightmap colour, weights three sets of volumes,
 * orients and colours the sun, and passes the value to the sound manager. Separately, injection
 * subscribes to client settings so that the bloom volumes follow EnableBloom.
 */
using System.Collections.Generic;
using System.Linq;
using Fennelia.AtmosphereNS;
using Fennelia.Sound;
using Fennelia.Utilities;
using SongsOfConquest.Client.Settings;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using Zenject;

namespace SongsOfConquest.Client.AtmosphereNS
{
	[ExecuteInEditMode]
	public class DayNightCycle : MonoBehaviour
	{
		private const float SPLINE_RESOLUTION = 16;
		
		/// <summary>
		/// The property ID is looked up once, so the per-frame SetGlobalColor call does not use a
		/// string name.
		/// </summary>
		private static readonly int LightmapColorProperty = Shader.PropertyToID("_LightmapColor");

		[Inject] private ISoundManager _soundManager;
		[Inject] private IClientSettings _clientSettings;
		[SerializeField] private AtmosphereSettings _settings;
		[SerializeField] private Transform _sunContainer;
		[SerializeField] private Light _sunLight;

		[SerializeField] private Volume[] _nightVolumes;
		/// <summary>
		/// Keeps data serialized under the field name _middayVolume loading into this array.
		/// </summary>
		[FormerlySerializedAs("_middayVolume")]
		[SerializeField] private Volume[] _middayVolumes;
		[SerializeField] private Volume[] _dayVolumes;
		[SerializeField] private Volume[] _bloomVolumes;
		
		/// <summary>
		/// The night, dusk, day order sets the control-point order of every spline, so timeValue
		/// moves through them in that sequence.
		/// </summary>
		private AtmosphereSettings.Group[] _allGroups;

		private CatmullRomSpline4D _skyColorCurve;
		private CatmullRomSpline4D _equatorColorCurve;
		private CatmullRomSpline4D _groundColorCurve;
		private CatmullRomSpline4D _lightmapColorCurve;

		private CatmullRomSpline2D _sunRotationCurve;
		private CatmullRomSpline4D _sunColor;
		private CatmullRomSpline2D _sunIntensityAndShadow;
		private CatmullRomSpline3D _volumeWeightCurve;

		private void Awake()
		{
			_allGroups = new AtmosphereSettings.Group[] {_settings.night, _settings.dusk, _settings.day};
			RebuildCurves();
		}

		/// <summary>
		/// Zenject calls this after injecting the fields. Calling the handler straight after
		/// subscribing applies the current bloom setting without waiting for a change.
		/// </summary>
		[Inject]
		private void Initialize()
		{
			_clientSettings.OnSettingsChanged += HandleSettingsChanged;
			HandleSettingsChanged();
		}

		private void OnDisable()
		{
			// The settings may be null, for example when running in edit mode without injection,
			// so the unsubscribe is skipped.
			if (_clientSettings == null)
			{
				return;
			}
			_clientSettings.OnSettingsChanged -= HandleSettingsChanged;
		}

		private void HandleSettingsChanged()
		{
			for (int i = 0; i < _bloomVolumes.Length; i++)
			{
				_bloomVolumes[i].enabled = _clientSettings.EnableBloom;
			}
		}

		private void RebuildCurves()
		{
			_skyColorCurve = CreateColorCurve(_allGroups.Select(x => x.ambientColorSky));
			_equatorColorCurve = CreateColorCurve(_allGroups.Select(x => x.ambientColorEquator));
			_groundColorCurve = CreateColorCurve(_allGroups.Select(x => x.ambientColorGround));
			_lightmapColorCurve = CreateColorCurve(_allGroups.Select(x => x.lightMapBackgroundColor));

			_sunRotationCurve = new CatmullRomSpline2D(_allGroups.Select(x => x.sunRotation), SPLINE_RESOLUTION);
			_sunColor = CreateColorCurve(_allGroups.Select(x => x.sunColor));
			_sunIntensityAndShadow = new CatmullRomSpline2D(_allGroups.Select(x => new float2(x.sunIntensity, x.sunShadowStrength)), SPLINE_RESOLUTION);
			// The spline passes through the unit axes. At the night point the weight is (1,0,0),
			// at dusk (0,1,0) and at day (0,0,1), so exactly at dusk only the midday volumes get
			// full weight, and between points the components blend.
			_volumeWeightCurve = new CatmullRomSpline3D(new float3[] {new float3(1, 0, 0), new float3(0, 1, 0), new float3(0, 0, 1)}, SPLINE_RESOLUTION);
		}

		/// <summary>
		/// Colours become RGBA float4 values, so all four channels are interpolated together.
		/// </summary>
		private static CatmullRomSpline4D CreateColorCurve(IEnumerable<Color> colors)
		{
			return new CatmullRomSpline4D(colors.Select(x => new float4(x.r, x.g, x.b, x.a)), SPLINE_RESOLUTION);
		}

		private void Update()
		{
			HandleChange();
		}

		private void HandleChange()
		{
			// timeBlendCurve remaps the raw time into the single parameter used by every sample
			// below and by the sound parameter.
			float timeValue = _settings.timeBlendCurve.Evaluate(Atmosphere.time);

			Atmosphere.ambience.skyColor = _skyColorCurve.EvaluateColor(timeValue);
			Atmosphere.ambience.equatorColor = _equatorColorCurve.EvaluateColor(timeValue);
			Atmosphere.ambience.groundColor = _groundColorCurve.EvaluateColor(timeValue);
			Atmosphere.ambience.lightMapColor = _lightmapColorCurve.EvaluateColor(timeValue);
			
			Shader.SetGlobalColor(LightmapColorProperty, Atmosphere.ambience.lightMapColor);

			float3 weight = _volumeWeightCurve.Evaluate(timeValue);
			for (int i = 0; i < _nightVolumes.Length; i++)
			{
				_nightVolumes[i].weight = weight.x;
			}
			for (int i = 0; i < _middayVolumes.Length; i++)
			{
				_middayVolumes[i].weight = weight.y;
			}
			for (int i = 0; i < _dayVolumes.Length; i++)
			{
				_dayVolumes[i].weight = weight.z;
			}

			float2 sunRotation = _sunRotationCurve.Evaluate(timeValue);
			// The y component turns the container and the x component tilts the light inside it,
			// so the two rotations combine.
			_sunContainer.localRotation = Quaternion.Euler(0, sunRotation.y, 0);
			//little swing so that the sun rise and set more nicely to the horizon
			_sunLight.transform.localRotation = Quaternion.Euler(sunRotation.x, 0, 0);
			_sunLight.color = _sunColor.EvaluateColor(timeValue);
			float2 intensityAndShadow = _sunIntensityAndShadow.Evaluate(timeValue);
			_sunLight.intensity = intensityAndShadow.x;
			_sunLight.shadowStrength = intensityAndShadow.y;

			// The null-conditional call lets the lighting still update when no sound manager was
			// injected.
			_soundManager?.SetRTCPValue("Weather_Time", timeValue);
		}
	}

	internal static class DayNightCycleExtensions
	{
		public static Color EvaluateColor(this CatmullRomSpline4D spline, float t)
		{
			float4 result = spline.Evaluate(t);
			return new Color(result.x, result.y, result.z, result.w);
		}
	}
}
