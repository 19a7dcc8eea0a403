using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Base of a scene's camera controller: it keeps the camera's position and places the
    /// scene's main camera there, starting from the position and angles in its settings.
    /// </summary>
    public abstract class AbstractCameraController : IInitializable
    {
        [Serializable]
        public class Settings
        {
            public Vector3 StartPosition;
            public Vector3 StartEulerAngles;
        }

        protected readonly Settings _settings;
        private Vector3 _position;

        protected AbstractCameraController(Settings settings)
        {
            _settings = settings;
            _position = settings.StartPosition;
        }

        public Vector3 Position
        {
            get => _position;
            set
            {
                _position = value;
                PlaceCamera();
            }
        }

        /// <summary>
        /// Binds the settings for T only, and T itself, built with the scene.
        /// </summary>
        public static void Install<T>(DiContainer container, Settings settings) where T : AbstractCameraController
        {
            container.BindInstance(settings).AsSingle().WhenInjectedInto<T>();
            container.BindInterfacesAndSelfTo<T>().AsSingle().NonLazy();
        }

        public virtual void Initialize()
        {
            PlaceCamera();
            Camera camera = Camera.main;
            if (camera != null)
            {
                camera.transform.eulerAngles = _settings.StartEulerAngles;
            }
        }

        private void PlaceCamera()
        {
            Camera camera = Camera.main;
            if (camera != null)
            {
                camera.transform.position = _position;
            }
        }
    }
}
