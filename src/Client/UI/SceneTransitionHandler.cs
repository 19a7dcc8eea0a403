/*
 * Covers the screen with a masked image and fades it in or out, optionally zooming the active
 * Cinemachine camera's field of view at the same time. The mask is driven by a "_maskAmount"
 * material property that moves between a dark value and a visible value. Each transition returns
 * an Async that completes when its coroutine ends. Only one transition may run at a time, tracked
 * by _async. When set up to reveal the scene on load, Awake starts dark and waits for scene
 * loading and the scene loader to finish, then after a delay it runs TransitionToVisible. Entering
 * a battle scene also queues two tutorials once it becomes visible.
 */
using DG.Tweening;
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.UI
{
    public class SceneTransitionHandler : MonoBehaviour
    {
        public bool IsDark { get; private set; } = false;

        [SerializeField]
        private float _delayBeforeAwakeTransition = 1f;

        [SerializeField]
        private Image _transitionImage;

        [SerializeField]
        private GameObject _postProcessingGameObject;

        [SerializeField]
        private GameObject _container;

        [FormerlySerializedAs("_transitionToVisibleOnAwake")]
        [SerializeField]
        private bool _transitionToVisibleOnSceneLoaded = false;

        [Header("To visible settings")]
        [SerializeField]
        private bool _toVisibleUsePostProcessing = true;

        [SerializeField]
        private float _toVisibleMaskDuration = 0.7f;

        [SerializeField]
        private Ease _toVisibleMaskEase = Ease.Linear;

        [SerializeField]
        private bool _toVisibleUseFOVTransition = true;

        [SerializeField]
        private Ease _toVisibleFovEase = Ease.Linear;

        [SerializeField]
        private float _toVisibleStartingFov = 10f;

        [SerializeField]
        private float _toVisibleFovDuration = 0.7f;

        [Header("To dark settings")]
        [SerializeField]
        private bool _toDarkUsePostProcessing = true;

        [SerializeField]
        private float _toDarkMaskDuration = 0.7f;

        [SerializeField]
        private Ease _toDarkMaskEase = Ease.Linear;

        [SerializeField]
        private bool _toDarkUseFOVTransition = true;

        [SerializeField]
        private float _toDarkFovDuration = 0.7f;

        [SerializeField]
        private Ease _toDarkFovEase = Ease.Linear;

        [SerializeField]
        private float _toDarkTargetFov = 10f;

        [Inject]
        private IAsyncTaskProcessor _asyncTaskProcessor;

        [Inject]
        private ITime _time;

        [Inject]
        private ICameraLookup _cameraLookup;

        [Inject]
        private ISceneLoader _sceneLoader;

        [Inject]
        private ISceneLoadingWaiter _sceneLoadingWaiter;

        [Inject]
        private ITutorialManager _tutorialManager;

        [InjectOptional]
        private ICommandWaiter _commandWaiter;

        /// <summary>
        /// Mask amounts for the fully dark and fully visible ends; the snaps and both tweens move
        /// between these two values.
        /// </summary>
        private const float BATTLE_TRANSITION_MATERIAL_DARK = 0.6f;
        private const float BATTLE_TRANSITION_MATERIAL_VISIBLE = -0.2f;

        /// <summary>
        /// Time left of the start delay, counted down in LateUpdate while the scene loader is still
        /// busy.
        /// </summary>
        private float _toVisibleCountdown;
        /// <summary>
        /// Non-null while a transition coroutine is running; both transition methods check it to
        /// refuse overlapping transitions.
        /// </summary>
        private Async _async;

        private void Awake()
        {
            // The image gets its own material copy, so setting "_maskAmount" does not change the
            // shared material asset.
            var materialCopy = new Material(_transitionImage.material);
            _transitionImage.material = materialCopy;

            if (_transitionToVisibleOnSceneLoaded)
            {
                _container.SetActive(true);
                _transitionImage.material.SetFloat("_maskAmount", BATTLE_TRANSITION_MATERIAL_DARK);
            }

            _sceneLoadingWaiter.Wait(() =>
            {
                if (_transitionToVisibleOnSceneLoaded)
                {
                    if (_sceneLoader.State == SceneLoaderState.Inactive)
                    {
                        // The loader is already idle, so the full delay is waited before
                        // revealing.
                        _asyncTaskProcessor.Delay(_delayBeforeAwakeTransition, _time).Wait(() => TransitionToVisible());
                    }
                    else
                    {
                        // The delay is counted down while the loader works, so loading time counts
                        // toward it; for example a 1 second delay with 0.4 seconds of further
                        // loading leaves about 0.6 seconds to wait.
                        if (_delayBeforeAwakeTransition > 0f)
                            _toVisibleCountdown = _delayBeforeAwakeTransition;

                        _sceneLoader.OnSceneLoaderStateChanged += HandleStateChanged;
                    }
                }
            });
        }

        private void LateUpdate()
        {
            if (_toVisibleCountdown > 0f)
            {
                // Counts down with frame time and may go to zero or below, which
                // HandleStateChanged treats as the delay having passed.
                _toVisibleCountdown -= Time.deltaTime;
            }
        }

        private void OnDestroy()
        {
            // Removing a handler that was never added is a no-op for C# events, so this is fine
            // when the subscription did not happen.
            _sceneLoader.OnSceneLoaderStateChanged -= HandleStateChanged;
        }

        private void HandleStateChanged()
        {
            if (_sceneLoader.State == SceneLoaderState.Inactive)
            {
                // Unsubscribes on the first idle state, so the reveal happens only once.
                _sceneLoader.OnSceneLoaderStateChanged -= HandleStateChanged;

                if (_toVisibleCountdown > 0f)
                {
                    _asyncTaskProcessor.Delay(_toVisibleCountdown, _time).Wait(() =>
                    {
                        TransitionToVisible();
                    });
                }
                else
                {
                    TransitionToVisible();
                }
            }
        }

        public void SnapToVisible()
        {
            _transitionImage.material.SetFloat("_maskAmount", BATTLE_TRANSITION_MATERIAL_VISIBLE);
        }

        public void SnapToDark()
        {
            _transitionImage.material.SetFloat("_maskAmount", BATTLE_TRANSITION_MATERIAL_DARK);
        }

        public Async TransitionToVisible()
        {
            // A second call during a transition logs an error and returns an Async that is already
            // complete, so callers waiting on it go on at once.
            if (_async != null)
            {
                Debug.LogError("Transition already in progress");
                return Async.MakePrecompleted();
            }

            _postProcessingGameObject.SetActive(_toVisibleUsePostProcessing);
            _container.SetActive(true);
            _async = new Async();
            StartCoroutine(TransitionToVisibleRoutine());
            // IsDark changes when the transition starts, not when it finishes.
            IsDark = false;
            return _async;
        }

        private IEnumerator TransitionToVisibleRoutine()
        {
            // Always starts from the dark value, so the fade runs over the full range even if the
            // mask was somewhere in between.
            SnapToDark();
            _container.SetActive(true);
            // Each step of the null-conditional chain can give null, and then the field-of-view
            // tween is skipped.
            var virtualCamera = _cameraLookup.GetBrain()?.ActiveVirtualCamera?.VirtualCameraGameObject?.GetComponent<Cinemachine.CinemachineVirtualCamera>();

            if (_toVisibleUseFOVTransition && virtualCamera != null)
            {
                // The camera's current field of view is the end value, and the tween starts from
                // the configured starting field of view and zooms back to it.
                var endFov = virtualCamera.m_Lens.FieldOfView;
                DOTween.To(() => _toVisibleStartingFov, x => virtualCamera.m_Lens.FieldOfView = x, endFov, _toVisibleFovDuration).SetEase(_toVisibleFovEase);
            }

            DOTween.To(() => _transitionImage.material.GetFloat("_maskAmount"), x => _transitionImage.material.SetFloat("_maskAmount", x),
                BATTLE_TRANSITION_MATERIAL_VISIBLE, _toVisibleMaskDuration).SetEase(_toVisibleMaskEase);
            // Waits for the longer of the two durations, the field-of-view one included even when
            // that tween is off; with the defaults this is 0.7 seconds.
            yield return new WaitForSeconds(Mathf.Max(_toVisibleFovDuration, _toVisibleMaskDuration));

            // The overlay is hidden only after the mask has reached the visible value.
            _container.SetActive(false);

            ShowTutorialForNewScene();

            // _async is cleared after completing, so a new transition can start right away from a
            // completion callback.
            _async.Complete();
            _async = null;
        }

        private void ShowTutorialForNewScene()
        {
            // The command waiter is an optional injection, so tutorials are queued only when one
            // is bound and the current scene is a battle.
            if (_sceneLoader.Current == SceneType.Battle && _commandWaiter != null)
            {
                _commandWaiter.Wait(_tutorialManager.ShowTutorial(TutorialType.BattleMenuIntro),
                    GetType().Name, float.MaxValue);
                _commandWaiter.Wait(_tutorialManager.ShowTutorial(TutorialType.BattleUnitOrder),
                    GetType().Name, float.MaxValue);
            }
        }

        public Async TransitionToDark()
        {
            if (_async != null)
            {
                Debug.LogError("Transition already in progress");
                return Async.MakePrecompleted();
            }

            // Unlike the reveal, this transition leaves the container active, so the screen stays
            // covered after it ends.
            _postProcessingGameObject.SetActive(_toDarkUsePostProcessing);
            _container.SetActive(true);
            _async = new Async();
            StartCoroutine(TransitionToDarkRoutine());
            IsDark = true;
            return _async;
        }

        private IEnumerator TransitionToDarkRoutine()
        {
            // Always starts from fully visible before fading to dark.
            SnapToVisible();
            var virtualCamera = _cameraLookup.GetBrain()?.ActiveVirtualCamera?.VirtualCameraGameObject?.GetComponent<Cinemachine.CinemachineVirtualCamera>();
            float startingFOV = 0f;
            if (_toDarkUseFOVTransition && virtualCamera != null)
            {
                startingFOV = virtualCamera.m_Lens.FieldOfView;
                // The getter returns the captured starting value, so the tween runs from the
                // camera's current field of view to the target one.
                DOTween.To(() => startingFOV, x => virtualCamera.m_Lens.FieldOfView = x, _toDarkTargetFov, _toDarkFovDuration).SetEase(_toDarkFovEase);
            }

            DOTween.To(() => _transitionImage.material.GetFloat("_maskAmount"), x => _transitionImage.material.SetFloat("_maskAmount", x),
                BATTLE_TRANSITION_MATERIAL_DARK, _toDarkMaskDuration).SetEase(_toDarkMaskEase);
            yield return new WaitForSeconds(Mathf.Max(_toDarkFovDuration, _toDarkMaskDuration));

            if (_toDarkUseFOVTransition && virtualCamera != null)
            {
                // Once the screen is dark, the camera's field of view is put back to what it was
                // before the zoom.
                virtualCamera.m_Lens.FieldOfView = startingFOV;
            }

            _async.Complete();
            _async = null;
        }
    }
}
