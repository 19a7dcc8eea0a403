using System;
using Cinemachine;
using SongsOfConquest.Common.Entities.Adventure;
using UnityEngine;

namespace SongsOfConquest.Client.Adventure
{
    /// <summary>
    /// Close-up cameras of the adventure map: one for story focus (with panning), one for targets
    /// shown left of a menu, one further left, and one for dialogue. Starting a focus stops the
    /// others; every change of focus raises OnCameraBlend once the camera has turned to it (a stopped
    /// focus's camera blends out first).
    /// </summary>
    public class AdventureFocusCameraSystem : MonoBehaviour, IAdventureFocusCameraSystem
    {
        public static event Action OnCameraBlend;

        [SerializeField] private CinemachineVirtualCamera _storyCamera;
        [SerializeField] private CinemachineVirtualCamera _targetLeftCamera;
        [SerializeField] private CinemachineVirtualCamera _targetFarLeftCamera;
        [SerializeField] private CinemachineVirtualCamera _dialogueCamera;

        private AdventureFocusCamera _story;
        private AdventureFocusCamera _targetLeft;
        private AdventureFocusCamera _targetFarLeft;
        private AdventureFocusCamera _dialogue;
        private AdventureFocusCamera _active;
        // Frames until OnCameraBlend, counted once no stopped camera blends out: the camera is placed after the frame's updates.
        private int _blendFrames;

        private void Awake()
        {
            _story = new AdventureFocusCamera(_storyCamera);
            _targetLeft = new AdventureFocusCamera(_targetLeftCamera);
            _targetFarLeft = new AdventureFocusCamera(_targetFarLeftCamera);
            _dialogue = new AdventureFocusCamera(_dialogueCamera);
        }

        private void Update()
        {
            _story.Update();
            _targetLeft.Update();
            _targetFarLeft.Update();
            _dialogue.Update();
            if (_blendFrames > 0 && !_story.IsStopping && !_targetLeft.IsStopping && !_targetFarLeft.IsStopping && !_dialogue.IsStopping && --_blendFrames == 0)
            {
                OnCameraBlend?.Invoke();
            }
        }

        public void StartStoryFocus(Transform transform, CameraFocusPointType cameraDistance, bool instantBlend, Vector2 panningOffset, float panningSpeed)
        {
            Focus(_story, transform);
            if (panningSpeed > 0)
            {
                _story.SetPanning(panningOffset, panningSpeed);
            }
        }

        public void StartTargetLeftFocus(Transform target, bool useFarLeft = false)
        {
            Focus(useFarLeft ? _targetFarLeft : _targetLeft, target);
        }

        public void StartDialogueInteractFocus(Transform target)
        {
            Focus(_dialogue, target);
        }

        public void SetDialogueTarget(Transform target)
        {
            if (_active == _dialogue)
            {
                _dialogue.SetTarget(target);
                _blendFrames = 2;
            }
        }

        public void StopFocus()
        {
            if (_active == null)
            {
                return;
            }

            _active.StopAll();
            _active = null;
            _blendFrames = 2;
        }

        private void Focus(AdventureFocusCamera camera, Transform target)
        {
            if (_active != null && _active != camera)
            {
                _active.StopAll();
            }

            _active = camera;
            camera.SetTarget(target);
            _blendFrames = 2;
        }
    }
}
