using System;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client
{
    /// <summary>
    /// Base of a scene's camera controller: it keeps the camera's position and places the
    /// scene's main camera to look at it, starting from the position and angles in its settings. A close-up
    /// (a live virtual camera, which the camera's brain follows) takes the camera while it lasts.
    /// </summary>
    public abstract class AbstractCameraController : IInitializable, ILateTickable
    {
        [Serializable]
        public class Settings
        {
            public Vector3 StartPosition;
            public Vector3 StartEulerAngles;
        }

        protected readonly Settings _settings;
        private Vector3 _position;
        private bool _isCloseUp;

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
            Camera camera = Camera.main;
            if (camera != null)
            {
                camera.transform.eulerAngles = _settings.StartEulerAngles;
            }
            PlaceCamera();
        }

        // When the last close-up ends, the camera comes back to where this controller keeps it, at its start angles.
        public void LateTick()
        {
            Camera camera = Camera.main;
            bool isCloseUp = camera != null && camera.TryGetComponent(out Cinemachine.CinemachineBrain brain) && brain.ActiveVirtualCamera != null;
            if (_isCloseUp && !isCloseUp)
            {
                camera.transform.eulerAngles = _settings.StartEulerAngles;
                PlaceCamera();
            }
            _isCloseUp = isCloseUp;
        }

        // The position is a ground point and the camera's height (its y); the camera stands back along its view from
        // that point, at that height, so the middle of the screen shows the point.
        private void PlaceCamera()
        {
            Camera camera = Camera.main;
            if (camera != null)
            {
                Vector3 forward = camera.transform.forward;
                camera.transform.position = new Vector3(_position.x, 0f, _position.z) - forward * (_position.y / -forward.y);
            }
        }
    }
}
