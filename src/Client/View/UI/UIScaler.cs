/*
 * Sets the reference resolution of every CanvasScaler under this object from the UI size setting,
 * refreshing when a scene finishes loading or the settings change. The scaler list is collected
 * again after each scene load.
 */
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Settings;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.View.UI {
	public class UIScaler : MonoBehaviour {
		[Inject] private IClientSettings _clientSettings;
		[Inject] private ISceneLoader _sceneLoader;

		private CanvasScaler[] _scalers;

		private void Start() {
			_sceneLoader.OnSceneLoadCompleted += HandleSceneLoaded;
			_clientSettings.OnSettingsChanged += HandleSettingsChanged;
			HandleSceneLoaded();
		}

		private void OnDestroy() {
			_clientSettings.OnSettingsChanged -= HandleSettingsChanged;
			_sceneLoader.OnSceneLoadCompleted -= HandleSceneLoaded;
		}

		private void HandleSettingsChanged() {
			SetScale();
		}

		private void HandleSceneLoaded() {
			_scalers = gameObject.GetComponentsInChildren<CanvasScaler>();
			
			SetScale();
		}
		
		private void SetScale() {
			if (_scalers == null) {
				Debug.LogWarning("Found no CanvasScalers");
				return;
			}

			// Width stays 3840; a UISize of 1 or more divides the height, giving 2160 / 1.19 ≈
			// 1815.1, while below 1 it stays 2160.
			var resolution = new Vector2(3840, 2160f / ((int)_clientSettings.UISize >= 1 ? 1.19f : 1f));
			
			foreach (var scaler in _scalers) {
				scaler.referenceResolution = resolution;
			}
		}
	}
}
