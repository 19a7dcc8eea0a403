using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Keeps the point sounds are heard from with the scene's main camera, at the offset in its
    /// settings; the point is an object named "AudioListener" that lives as long as this does.
    /// </summary>
    public class AudioListenerPositioner : IInitializable, ILateTickable, IDisposable
    {
        [Serializable]
        public class Settings
        {
            public Vector3 Offset;
        }

        private readonly Settings _settings;
        private GameObject _listener;

        public AudioListenerPositioner(Settings settings)
        {
            _settings = settings;
        }

        public void Initialize()
        {
            _listener = new GameObject("AudioListener");
            LateTick();
        }

        public void LateTick()
        {
            Camera camera = Camera.main;
            if (camera != null && _listener != null)
            {
                _listener.transform.position = camera.transform.position + _settings.Offset;
            }
        }

        public void Dispose()
        {
            if (_listener != null)
            {
                UnityEngine.Object.Destroy(_listener);
            }
        }
    }
}
