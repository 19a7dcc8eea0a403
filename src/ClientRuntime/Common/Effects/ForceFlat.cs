/*
 * Pins the object's world rotation to 90 degrees about the X axis, whatever its parent does. In
 * edit mode it applies the rotation on Start and OnEnable. In play mode it also reapplies it at
 * the end of the first frame and whenever the camera zoom changes. A flag keeps the zoom
 * subscription from being added twice.
 */
using System.Collections;
using Fennelia.Selection;
using SongsOfConquest.Utilities;
using UnityEngine;

namespace ClientRuntime.Common.Effects
{
    [ExecuteInEditMode]
    public class ForceFlat : SelectableIgnoreBehavior
    {
        private bool _didRegisterListeners;
        private void Start()
        {
            if (!Application.isPlaying)
            {
                HandleCameraRotation();
                return;
            }

            StartCoroutine(LateInitialize());
        }

        private IEnumerator LateInitialize()
        {
            // Deferred to the end of the first frame, so the rotation is set again after that
            // frame's updates.
            yield return new WaitForEndOfFrame();
            HandleCameraRotation();
        }

        public void OnEnable()
        {
            HandleCameraRotation();
        }

        public void Awake()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            
            RegisterListeners();
        }

        public void OnDestroy()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            
            UnregisterListeners();
        }

        private void RegisterListeners()
        {
            if (!_didRegisterListeners)
            {
                _didRegisterListeners = true;
                CameraZoomer.OnZoomChanged += HandleCameraRotation;
            }
        }
        
        private void UnregisterListeners()
        {
            if (_didRegisterListeners)
            {
                _didRegisterListeners = false;
                CameraZoomer.OnZoomChanged -= HandleCameraRotation;
            }
        }

        private void HandleCameraRotation()
        {
            transform.rotation = Quaternion.Euler(90, 0, 0);
        }
    }
    
}
