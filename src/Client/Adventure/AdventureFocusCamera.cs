/*
 * Keeps a pool of Cinemachine virtual cameras cloned from one base camera. The camera following
 * the current focus target gets the highest priority, so Cinemachine blends to it. SetTarget
 * reuses a camera already following the target or spawns one from the pool. StopAll schedules
 * every active camera for despawn after a delay that Update counts down each frame. SetPanning
 * needs a target set first; after that, Update slides the target transform itself along a smoothed
 * path.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    public class AdventureFocusCamera
    {
        private CinemachineVirtualCamera _baseCamera;

        /// <summary>
        /// A watched camera gets 11 plus the active count, so the newest spawn outranks earlier
        /// ones; unwatched and pooled cameras drop to 0.
        /// </summary>
        private int _inactivePrio;
        private int _activePrio = 11;
        private float _stopTime;

        private Transform _currentTarget;
        private float _panningStartTime;
        private float _panningLength;
        private Vector3 _panningStart;
        private Vector3 _panningEnd;
        private float _panningSpeed;

        private List<CinemachineVirtualCamera> _activeCameras = new List<CinemachineVirtualCamera>();
        private Queue<CinemachineVirtualCamera> _inactiveCameras = new Queue<CinemachineVirtualCamera>();
        /// <summary>
        /// Pending despawns, each with its own countdown; IsStopping is true while any remain.
        /// </summary>
        private List<StopCameraDefinition> _camerasToStop = new List<StopCameraDefinition>();

        public AdventureFocusCamera(CinemachineVirtualCamera baseCamera, float stopDelayTime = 0.5f)
        {
            _baseCamera = baseCamera;
            _stopTime = stopDelayTime;

            Despawn(_baseCamera);

            var transposer = baseCamera.GetComponentInChildren<CinemachineFramingTransposer>();

            if (transposer != null)
            {
                // Clones made by Spawn copy this dolly-only setting from the base object.
                transposer.m_AdjustmentMode = CinemachineFramingTransposer.AdjustmentMode.DollyOnly;
            }
        }

        public bool IsStopping => _camerasToStop.Count > 0;

        public void SetTarget(Transform target)
        {
            _currentTarget = target;
            bool isAlreadyWatching = false;

            foreach (CinemachineVirtualCamera activeCamera in _activeCameras)
            {
                if (activeCamera.Follow == target)
                {
                    // Raising this camera and dropping all others makes Cinemachine switch back to
                    // it, and its pending stop is cancelled so it is not despawned while watched.
                    activeCamera.Priority = _activePrio + _activeCameras.Count;
                    isAlreadyWatching = true;

                    var stoppingCam = _camerasToStop.FirstOrDefault(x => x.Camera == activeCamera);

                    if (stoppingCam != null)
                    {
                        _camerasToStop.Remove(stoppingCam);
                    }
                }
                else
                {
                    activeCamera.Priority = _inactivePrio;
                }
            }

            if (!isAlreadyWatching)
            {
                SetTarget(Spawn(), target);
            }
        }

        public void SetPanning(Vector2 offset, float speed)
        {
            _panningStartTime = Time.time;
            _panningStart = _currentTarget.position;
            // The offset applies on the ground plane: offset.y moves along z and the end height is
            // forced to 0, e.g. start (2,1,2) with offset (3,4) ends at (5,0,6).
            _panningEnd = new Vector3(_panningStart.x + offset.x, 0, _panningStart.z + offset.y);

            _panningLength = Vector3.Distance(_currentTarget.position, _panningEnd);

            _panningSpeed = speed;
        }

        public void Update(float brainXRotation = 0.0f)
        {
            // Walks backwards so RemoveAt does not skip the next entry; StopCameraDefinition is a
            // class, so the decrement changes the stored entry.
            for (int i = _camerasToStop.Count - 1; i >= 0; i--)
            {
                var def = _camerasToStop[i];
                def.TimeLeft -= Time.deltaTime;

                if (def.TimeLeft <= 0.0f)
                {
                    _camerasToStop.RemoveAt(i);
                    Despawn(def.Camera);
                }
            }

            // Camera panning
            if (_panningSpeed > 0.0001f && _currentTarget != null)
            {
                // With speed 5 and length 5, after 0.5 s the ratio is 0.5 and SmoothStep returns
                // 0.5; SmoothStep clamps past 1, so the target rests at the end point.
                float distCovered = (Time.time - _panningStartTime) * _panningSpeed;
                float fracJourney = Mathf.SmoothStep(0.0f, 1.0f, distCovered / _panningLength);
                _currentTarget.transform.position = Vector3.Lerp(_panningStart, _panningEnd, fracJourney);
            }

            if (brainXRotation > 0)
            {
                Vector3 eulerRotation = _baseCamera.transform.eulerAngles;
                _baseCamera.transform.rotation = Quaternion.Euler(brainXRotation, eulerRotation.y, eulerRotation.z);
            }
        }

        public void StopAll()
        {
            foreach (var camera in _activeCameras)
            {
                SetCameraToStop(camera);
            }
        }

        private void SetCameraToStop(CinemachineVirtualCamera camera)
        {
            // Any stop also ends the current panning, since Update only pans while the speed is
            // above zero.
            _panningSpeed = 0.0f;

            var camToStop = _camerasToStop.FirstOrDefault(x => x.Camera == camera);

            if (camToStop == null)
            {
                _camerasToStop.Add(new StopCameraDefinition() { Camera = camera, TimeLeft = _stopTime });
            }
            else
            {
                // A camera already scheduled restarts its full delay instead of getting a second
                // entry.
                camToStop.TimeLeft = _stopTime;
            }
        }

        private void SetTarget(CinemachineVirtualCamera camera, Transform target)
        {
            camera.gameObject.SetActive(true);
            // Runs after Spawn added the camera, so with one camera already active the new one
            // gets 11 + 2 = 13.
            camera.Priority = _activePrio + _activeCameras.Count;
            camera.transform.position = target.position;

            camera.Follow = target;
            camera.LookAt = target;
        }
        
        private CinemachineVirtualCamera Spawn()
        {
            CinemachineVirtualCamera camera = null;

            if (_inactiveCameras.Count > 0)
            {
                camera = _inactiveCameras.Dequeue();
            }
            else
            {
                camera = GameObject.Instantiate(_baseCamera.gameObject, _baseCamera.transform.parent).GetComponent<CinemachineVirtualCamera>();
                camera.name = _baseCamera.name;
            }

            camera.gameObject.SetActive(true);
            _activeCameras.Add(camera);

            return camera;
        }

        private void Despawn(CinemachineVirtualCamera camera)
        {
            camera.Priority = _inactivePrio;
            camera.gameObject.SetActive(false);
            _activeCameras.Remove(camera);
            _inactiveCameras.Enqueue(camera);
        }

        private class StopCameraDefinition
        {
            public float TimeLeft;
            public CinemachineVirtualCamera Camera;
        }
    }
}
