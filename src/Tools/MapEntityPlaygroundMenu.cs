/*
 * Builds a debug scene for previewing map entity blueprints and auditioning their sounds. OnEnable
 * wires the buttons, toggles and sliders. Start sets fixed audio and atmosphere values and picks a
 * first category. Each category or blueprint change flows through SetCategory into SetBlueprint,
 * which stops sounds, clears buttons and the preview, then spawns the prefab and per-blueprint
 * sound buttons. Every sound posted from the menu is kept in _activeControllers; RefreshAllAudio
 * rebuilds one Stop button per entry, and Update prunes finished controllers and triggers that
 * rebuild. Blueprint buttons come from _buttonPool, while Stop buttons come from a hand-managed
 * queue.
 */
using System.Collections.Generic;
using Fennelia.AtmosphereNS;
using Fennelia.GameConfig;
using Fennelia.Sound;
using Fennelia.Utilities;
using ModestTree;
using SongsOfConquest.Client.Audio;
using SongsOfConquest.Client.Settings;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common;
using SongsOfConquest.Common.Entities;
using SongsOfConquest.Common.Entities.Adventure;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Tools
{
    public class MapEntityPlaygroundMenu : MonoBehaviour
    {

        /// <summary>
        /// Source of the valid categories and of the blueprints within each.
        /// </summary>
        [SerializeField]
        private MapEntityManifest _mapEntityManifest;

        [SerializeField]
        private UIButton _buttonPrefab;

        [SerializeField]
        private UITransform _buttonParent;

        [SerializeField]
        private UITextMesh _categoryText;

        [SerializeField]
        private UIButton _categoryLeftButton;

        [SerializeField]
        private UIButton _categoryRightButton;

        [SerializeField]
        private UITextMesh _entityText;

        [SerializeField]
        private UIButton _entityLeftButton;

        [SerializeField]
        private UIButton _entityRightButton;

        /// <summary>
        /// Holds the preview object and is the game object sounds are posted on; its position also
        /// anchors the listener sliders.
        /// </summary>
        [SerializeField]
        private Transform _entityParent;

        [SerializeField]
        private UIButton _playSelectSoundButton;

        [SerializeField]
        private UIButton _playDeselectSoundButton;

        [SerializeField]
        private UIButton _startAmbienceSoundButton;

        [SerializeField]
        private UIButton _stopAmbienceSoundButton;

        /// <summary>
        /// Prefab for the Stop buttons that Spawn and Despawn manage under _soundButtonParent.
        /// </summary>
        [SerializeField]
        private UIButton _soundButtonPrefab;

        [SerializeField]
        private Transform _soundButtonParent;

        [SerializeField]
        private UISlider _cameraDistanceToGroundSlider;

        [SerializeField]
        private UIToggle _showAudioEmittersToggle;

        [SerializeField]
        private UIToggle _showAudioListenerToggle;

        [SerializeField]
        private UISlider _audioListenerXPosSlider;

        [SerializeField]
        private UISlider _audioListenerYPosSlider;

        [SerializeField]
        private UISlider _audioListenerZPosSlider;

        /// <summary>
        /// Pool for the blueprint-specific sound buttons; it is emptied on every blueprint change.
        /// </summary>
        private SimpleGameObjectPool<UIButton> _buttonPool;

        /// <summary>
        /// Stop buttons currently shown, one per controller in _activeControllers after a refresh.
        /// </summary>
        private List<UIButton> _activeEntries = new List<UIButton>();
        /// <summary>
        /// Hidden Stop buttons that Spawn reuses before it instantiates a new one.
        /// </summary>
        private Queue<UIButton> _inactiveEntries = new Queue<UIButton>();
        /// <summary>
        /// Events posted from this menu that Update has not yet seen report inactive.
        /// </summary>
        private List<IEventController> _activeControllers = new List<IEventController>();

        [Inject]
        private ISoundManager _soundManager = default;

        [Inject]
        private ILocalizationHandler _localization = default;

        [Inject]
        private IAudioListenerController _audioListenerController = default;

        [Inject]
        private DiContainer _container = default;

        [Inject]
        private IClientSettings _clientSettings = default;

        [Inject]
        private IGameConfig _gameConfig = default;

        /// <summary>
        /// Categories the manifest offers for the adventure editor profile, navigated by a wrapping
        /// index.
        /// </summary>
        private MapEntityCategory[] _allValidCategories;
        private int _categoryIndex = 0;

        /// <summary>
        /// Blueprints of the current category; SetBlueprint indexes into this array.
        /// </summary>
        private IMapEntityBlueprint[] _blueprintsWithinCategory;
        private int _blueprintIndex = 0;

        private IMapEntityBlueprint _currentBlueprint;
        private MapEntityCategory _currentCategory;

        /// <summary>
        /// Instance of the blueprint's prefab, destroyed on each blueprint change.
        /// </summary>
        private GameObject _mapEntityPreviewObject;
        private SelectableComponent _currentEntitySelectableComponent;
        private ViewComponent _currentEntityViewComponent;
        /// <summary>
        /// Holds only the most recent ambience event, so Stop Ambience ends that one and not
        /// earlier ones.
        /// </summary>
        private IEventController _ambienceController;

        void OnEnable()
        {
            // Named handlers are subscribed here and removed one by one in OnDisable.
            _categoryLeftButton.OnClicked += HandleCategoryLeftButtonClicked;
            _categoryRightButton.OnClicked += HandleCategoryRightButtonClicked;
            _entityLeftButton.OnClicked += HandleEntityLeftButtonClicked;
            _entityRightButton.OnClicked += HandleEntityRightButtonClicked;
            _playSelectSoundButton.OnClicked += HandlePlaySelectSoundButtonClicked;
            _playDeselectSoundButton.OnClicked += HandlePlayDeselectSoundButtonClicked;
            _startAmbienceSoundButton.OnClicked += HandleStartAmbienceSoundButtonClicked;
            _stopAmbienceSoundButton.OnClicked += HandleStopAmbienceSoundButtonClicked;
            _cameraDistanceToGroundSlider.OnSliderValueChanged += HandleCameraDistanceToGroundSliderChanged;

            // Each toggle starts from the stored debug setting and writes every change back to it.
            _showAudioListenerToggle.ToggleValue = _clientSettings.Debug.ShowAudioListener;
            _showAudioListenerToggle.OnToggleValueChanged += () =>
            {
                _clientSettings.Debug.ShowAudioListener = _showAudioListenerToggle.ToggleValue;
            };

            _showAudioEmittersToggle.ToggleValue = _clientSettings.Debug.ShowAudioEmitters;
            _showAudioEmittersToggle.OnToggleValueChanged += () =>
            {
                _clientSettings.Debug.ShowAudioEmitters = _showAudioEmittersToggle.ToggleValue;
            };



            // The listener starts on the preview parent, and each slider spans five units either
            // side of it, e.g. a parent at x = 10 gives a range of 5 to 15 starting at 10.
            _audioListenerController.ListenerTransform.Position = _entityParent.position;
            _audioListenerXPosSlider.DrawAsPercent = false;
            _audioListenerXPosSlider.SliderMinValue = _entityParent.position.x - 5f;
            _audioListenerXPosSlider.SliderMaxValue = _entityParent.position.x + 5f;
            _audioListenerXPosSlider.SliderValue = _entityParent.position.x;
            _audioListenerXPosSlider.OnSliderValueChanged += (IUISlider slider) =>
            {
                // Read, change one axis, then write back, so the other two axes keep whatever the
                // other sliders set.
                var pos = _audioListenerController.ListenerTransform.Position;
                pos.x = slider.SliderValue;
                _audioListenerController.ListenerTransform.Position = pos;
            };

            _audioListenerYPosSlider.DrawAsPercent = false;
            _audioListenerYPosSlider.SliderMinValue = _entityParent.position.y - 5f;
            _audioListenerYPosSlider.SliderMaxValue = _entityParent.position.y + 5f;
            _audioListenerYPosSlider.SliderValue = _entityParent.position.y;
            _audioListenerYPosSlider.OnSliderValueChanged += (IUISlider slider) =>
            {
                var pos = _audioListenerController.ListenerTransform.Position;
                pos.y = slider.SliderValue;
                _audioListenerController.ListenerTransform.Position = pos;
            };

            _audioListenerZPosSlider.DrawAsPercent = false;
            _audioListenerZPosSlider.SliderMinValue = _entityParent.position.z - 5f;
            _audioListenerZPosSlider.SliderMaxValue = _entityParent.position.z + 5f;
            _audioListenerZPosSlider.SliderValue = _entityParent.position.z;
            _audioListenerZPosSlider.OnSliderValueChanged += (IUISlider slider) =>
            {
                var pos = _audioListenerController.ListenerTransform.Position;
                pos.z = slider.SliderValue;
                _audioListenerController.ListenerTransform.Position = pos;
            };

            // Rebuilt on every enable; HandleButtonDespawned clears the click handlers of each
            // despawned button.
            _buttonPool = new SimpleGameObjectPool<UIButton>(_buttonPrefab, _buttonParent.MonoTransform, _container);
            _buttonPool.OnDespawned += HandleButtonDespawned;
        }

        void OnDisable()
        {
            _categoryLeftButton.OnClicked -= HandleCategoryLeftButtonClicked;
            _categoryRightButton.OnClicked -= HandleCategoryRightButtonClicked;
            _entityLeftButton.OnClicked -= HandleEntityLeftButtonClicked;
            _entityRightButton.OnClicked -= HandleEntityRightButtonClicked;
            _playSelectSoundButton.OnClicked -= HandlePlaySelectSoundButtonClicked;
            _playDeselectSoundButton.OnClicked -= HandlePlayDeselectSoundButtonClicked;
            _startAmbienceSoundButton.OnClicked -= HandleStartAmbienceSoundButtonClicked;
            _stopAmbienceSoundButton.OnClicked -= HandleStopAmbienceSoundButtonClicked;
            _cameraDistanceToGroundSlider.OnSliderValueChanged -= HandleCameraDistanceToGroundSliderChanged;
            _buttonPool.OnDespawned -= HandleButtonDespawned;

            // The lambdas above were anonymous and cannot be removed with -=, so these delegates
            // are set to null, which drops every subscriber.
            _showAudioListenerToggle.OnToggleValueChanged = null;
            _showAudioEmittersToggle.OnToggleValueChanged = null;
            _audioListenerXPosSlider.OnSliderValueChanged = null;
            _audioListenerYPosSlider.OnSliderValueChanged = null;
            _audioListenerZPosSlider.OnSliderValueChanged = null;
        }

        private void HandleCameraDistanceToGroundSliderChanged(IUISlider slider)
        {
            // Forwards the 0 to 1 slider value to the sound manager's named real-time parameter.
            _soundManager.SetRTCPValue("CameraDistanceToGround", slider.SliderValue);
        }

        private void Start()
        {
            // Fixes the slider to a 0 to 1 range starting at 0, shown as a plain number rather
            // than a percent.
            _cameraDistanceToGroundSlider.SliderMinLimit = 0;
            _cameraDistanceToGroundSlider.SliderMinValue = 0;
            _cameraDistanceToGroundSlider.SliderMaxLimit = 1;
            _cameraDistanceToGroundSlider.SliderMaxValue = 1;
            _cameraDistanceToGroundSlider.SliderValue = 0;
            _cameraDistanceToGroundSlider.DrawAsPercent = false;

            _soundManager.PostEvent("Common_SceneLoaded_AdventureScene");
            // This explicit call makes sure the sound parameter holds the starting 0, whether or
            // not setting SliderValue raised the change event.
            HandleCameraDistanceToGroundSliderChanged(_cameraDistanceToGroundSlider);
            // Fixed atmosphere values, so every preview is shown under the same conditions.
            Atmosphere.time = 1.0f;
            Atmosphere.rain = 0.0f;
            Atmosphere.thunder = 0.0f;

            // Clears anything placed under the preview parent in the scene. Destroy is deferred to
            // the end of the frame, so childCount and GetChild(i) stay stable during the loop.
            for (int i = 0; i < _entityParent.childCount; i++)
            {
                Object.Destroy(_entityParent.GetChild(i).gameObject);
            }

            _allValidCategories = _mapEntityManifest.GetAllValidCategories(_gameConfig, ContentProfileType.AdventureEditor);
            // The arrows are only useful when there is more than one category to cycle through.
            _categoryLeftButton.Active = (_allValidCategories.Length > 1);
            _categoryRightButton.Active = (_allValidCategories.Length > 1);

            // Opens on Camps when available, else on the first category. SetCategory indexes the
            // array directly, so at least one category is required.
            int index = _allValidCategories.IndexOf(MapEntityCategory.Camps);
            if (index == -1)
            {
                index = 0;
            }

            SetCategory(index);
        }

        private void Update()
        {
            // Walks backwards so that RemoveAt does not shift entries still waiting to be checked.
            bool didModify = false;
            if (_activeControllers.Count > 0)
            {
                for (int i = _activeControllers.Count - 1; i >= 0; i--)
                {
                    if (!_activeControllers[i].IsActive)
                    {
                        _activeControllers.RemoveAt(i);
                        didModify = true;
                    }
                }
            }

            // Rebuilds the Stop buttons only when a controller finished, not on every frame.
            if (didModify)
            {
                RefreshAllAudio();
            }
        }


        private void SetCategory(int categoryIndex)
        {
            _categoryIndex = categoryIndex;
            _currentCategory = _allValidCategories[_categoryIndex];
            // The category enum value is formatted into the localization key path.
            _categoryText.Text = _localization.GetText($"MapEntities/Category/{_currentCategory}");

            // The blueprint arrows hide when there are zero or one blueprints, and SetBlueprint(0)
            // then opens the first.
            _blueprintsWithinCategory = _mapEntityManifest.GetAllBlueprints(_currentCategory).ToArray();
            _entityLeftButton.Active = (_blueprintsWithinCategory.Length > 1);
            _entityRightButton.Active = (_blueprintsWithinCategory.Length > 1);

            SetBlueprint(0);
        }

        private void SetBlueprint(int blueprintIndex)
        {
            // Old sounds, pooled buttons and the preview are torn down before the new blueprint is
            // read. Stopped controllers leave _activeControllers later, in Update.
            StopAllSounds();
            _buttonPool.DespawnAll();
            DestroyPreview();

            _blueprintIndex = blueprintIndex;
            _currentBlueprint = _blueprintsWithinCategory[blueprintIndex];
            _entityText.Text = _localization.GetText(_currentBlueprint.NameKey);

            // The select and deselect buttons show only for blueprints that have a
            // SelectableComponent.
            _currentEntitySelectableComponent = _currentBlueprint.GetComponentBlueprint<SelectableComponent>();
            _playSelectSoundButton.Active = (_currentEntitySelectableComponent != null);
            _playDeselectSoundButton.Active = (_currentEntitySelectableComponent != null);

            if (_currentBlueprint.TryGetComponentBlueprint(out _currentEntityViewComponent))
            {
                // Prefers the default prefab and falls back to the editor prefab. With neither, no
                // preview is spawned, but labels and buttons are still set.
                if (_currentEntityViewComponent._defaultPrefab != null)
                {
                    _mapEntityPreviewObject = Object.Instantiate(_currentEntityViewComponent._defaultPrefab, _entityParent);
                }
                else if (_currentEntityViewComponent._editorPrefab != null)
                {
                    _mapEntityPreviewObject = Object.Instantiate(_currentEntityViewComponent._editorPrefab, _entityParent);
                }

                // An empty key shows a red NO KEY label through rich text instead of a blank.
                string label = (string.IsNullOrEmpty(_currentEntityViewComponent.AmbienceSoundKey)) ? "<color=red>NO KEY</color>" : _currentEntityViewComponent.AmbienceSoundKey;

                _startAmbienceSoundButton.Text = $"Start Ambience Sound ({label})";
                _stopAmbienceSoundButton.Text = $"Stop Ambience Sound ({label})";

                // The upgrade button needs both the flag and a non-empty key.
                if (_currentEntityViewComponent.SpecificUpgradeSound)
                {
                    if (!string.IsNullOrEmpty(_currentEntityViewComponent.SpecificUpgradeSoundKey))
                    {
                        UIButton specificUpgradeButton = _buttonPool.Spawn();
                        specificUpgradeButton.Text = $"Play Special Upgrade ({_currentEntityViewComponent.SpecificUpgradeSoundKey})";
                        // The lambda reads _currentEntityViewComponent at click time. It still
                        // refers to the blueprint that spawned the button, because SetBlueprint
                        // despawns these buttons, clearing their handlers, before the field
                        // changes.
                        specificUpgradeButton.OnClicked += () =>
                        {
                            _activeControllers.Add(_soundManager.PostEvent(_currentEntityViewComponent.SpecificUpgradeSoundKey, _entityParent.gameObject));
                        };
                    }
                }

                // Level-state buttons appear only when the view has a level state key: None first,
                // then one per tier.
                if (!string.IsNullOrEmpty(_currentEntityViewComponent.LevelStateSoundKey))
                {
                    UIButton levelNoneButton = _buttonPool.Spawn();
                    levelNoneButton.Text = $"Set Level State: None ({_currentEntityViewComponent.LevelStateSoundKey})";
                    levelNoneButton.OnClicked += () =>
                    {
                        _soundManager.SetState(_currentEntityViewComponent.LevelStateSoundKey, "None");
                    };

                    if (_currentBlueprint.TryGetComponentBlueprint(out LevelComponent levelComponent))
                    {
                        // One tier per upgrade plus the base level, e.g. 2 upgrades give 3
                        // buttons, Tier_1 to Tier_3.
                        int levelUpgrades = levelComponent.LevelUpgrades.Count + 1;
                        for (int i = 0; i < levelUpgrades; i++)
                        {
                            // Copies i into a per-iteration local so each lambda keeps its own
                            // tier. Capturing i directly would give every button the value i holds
                            // after the loop.
                            int currentLevel = i + 1;
                            UIButton levelButton = _buttonPool.Spawn();
                            levelButton.Text = $"Set Level State: Tier_{currentLevel} ({_currentEntityViewComponent.LevelStateSoundKey})";
                            levelButton.OnClicked += () =>
                            {
                                _soundManager.SetState(_currentEntityViewComponent.LevelStateSoundKey, $"Tier_{currentLevel}");
                            };
                        }
                    }
                }


            }
            else
            {
                // Cleared so the ambience handlers do nothing for blueprints without a
                // ViewComponent.
                _currentEntityViewComponent = null;
            }

            // Labels are updated only when the select buttons are shown; hidden buttons keep their
            // old text.
            if (_currentEntitySelectableComponent != null)
            {
                string selectLabel = (string.IsNullOrEmpty(_currentEntitySelectableComponent.SelectSoundKey)) ? "<color=red>NO KEY</color>" : _currentEntitySelectableComponent.SelectSoundKey;
                string deselectLabel = (string.IsNullOrEmpty(_currentEntitySelectableComponent.DeselectSoundKey)) ? "<color=red>NO KEY</color>" : _currentEntitySelectableComponent.DeselectSoundKey;
                _playSelectSoundButton.Text = $"Play Select Sound({selectLabel})";
                _playDeselectSoundButton.Text = $"Play Deselect Sound({deselectLabel})";
            }
        }

        private void RefreshAllAudio()
        {
            // Hides every Stop button and spawns one per controller still listed, so the list
            // shows exactly what can be stopped.
            DespawnAll();
            foreach (var item in _activeControllers)
            {
                Spawn(item);
            }
        }

        private void DestroyPreview()
        {
            // The null check lets this run when no preview was spawned.
            if (_mapEntityPreviewObject != null)
            {
                Destroy(_mapEntityPreviewObject);
                _mapEntityPreviewObject = null;
            }
        }

        private void HandlePlayDeselectSoundButtonClicked()
        {
            if (_currentEntitySelectableComponent != null)
            {
                // Posted on the preview parent object and added to the list, so the refresh shows
                // a Stop button at once.
                _activeControllers.Add(_soundManager.PostEvent(_currentEntitySelectableComponent.DeselectSoundKey, _entityParent.gameObject));
                RefreshAllAudio();
            }
        }

        private void HandlePlaySelectSoundButtonClicked()
        {
            if (_currentEntitySelectableComponent != null)
            {
                _activeControllers.Add(_soundManager.PostEvent(_currentEntitySelectableComponent.SelectSoundKey, _entityParent.gameObject));
                RefreshAllAudio();
            }
        }

        private void HandleStopAmbienceSoundButtonClicked()
        {
            // The null-conditional covers a Stop click before any ambience was started.
            _ambienceController?.Stop();
        }

        private void HandleStartAmbienceSoundButtonClicked()
        {
            if (_currentEntityViewComponent != null)
            {
                // Replaces the reference, so an earlier ambience keeps playing and only its own
                // Stop button can end it.
                _ambienceController = _soundManager.PostEvent(_currentEntityViewComponent.AmbienceSoundKey, _entityParent.gameObject);
                _activeControllers.Add(_ambienceController);
                RefreshAllAudio();
            }
        }

        private void HandleEntityRightButtonClicked()
        {
            // Wraps around, e.g. with 4 blueprints, index 3 goes to 0.
            int newBlueprintIndex = _blueprintIndex + 1;
            if (newBlueprintIndex >= _blueprintsWithinCategory.Length)
            {
                newBlueprintIndex = 0;
            }

            SetBlueprint(newBlueprintIndex);
        }

        private void HandleEntityLeftButtonClicked()
        {
            // Wraps backwards, e.g. index 0 goes to the last blueprint.
            int newBlueprintIndex = _blueprintIndex - 1;
            if (newBlueprintIndex < 0)
            {
                newBlueprintIndex = _blueprintsWithinCategory.Length - 1;
            }

            SetBlueprint(newBlueprintIndex);
        }

        private void HandleCategoryRightButtonClicked()
        {
            // Same wrap rule over categories; a new category always opens its first blueprint.
            int newCategoryIndex = _categoryIndex + 1;
            if (newCategoryIndex >= _allValidCategories.Length)
            {
                newCategoryIndex = 0;
            }

            SetCategory(newCategoryIndex);
        }

        private void HandleCategoryLeftButtonClicked()
        {
            // From index 0 this wraps to the last category.
            int newCategoryIndex = _categoryIndex - 1;
            if (newCategoryIndex < 0)
            {
                newCategoryIndex = _allValidCategories.Length - 1;
            }

            SetCategory(newCategoryIndex);
        }


        /// <summary>
        /// Reuses a queued hidden button or instantiates the sound button prefab, then labels it
        /// with the event key and wires its click to stop that event.
        /// </summary>
        private UIButton Spawn(IEventController eventController)
        {
            UIButton entry = null;

            if (_inactiveEntries.Count > 0)
            {
                entry = _inactiveEntries.Dequeue();
            }
            else
            {
                entry = Object.Instantiate(_soundButtonPrefab, _soundButtonParent);
            }

            entry.gameObject.SetActive(true);
            _activeEntries.Add(entry);
            entry.Text = $"Stop - {eventController.Key}";
            entry.TextMesh.FontType = FontType.MuliBlackSmall;
            // A click stops the event; Update later sees it inactive and rebuilds the list, which
            // removes this button.
            entry.OnClicked += eventController.Stop;
            // Moves the entry to the end of its parent, so new Stop buttons appear in posting
            // order.
            entry.MakeLastSibling();

            return entry;
        }

        /// <summary>
        /// Stops each listed controller but leaves the list intact; Update removes them once they
        /// report inactive.
        /// </summary>
        private void StopAllSounds()
        {
            foreach (IEventController eventController in _activeControllers)
            {
                eventController.Stop();
            }
        }

        private void Despawn(UIButton entry)
        {
            // Handlers are cleared before reuse, or a recycled button would also stop the
            // controller it was first wired to.
            entry.OnClicked = null;
            entry.gameObject.SetActive(false);
            entry.transform.SetAsLastSibling();
            _inactiveEntries.Enqueue(entry);
            _activeEntries.Remove(entry);
        }

        private void DespawnAll()
        {
            // Runs backwards because Despawn removes the entry from _activeEntries.
            for (int i = _activeEntries.Count - 1; i >= 0; i--)
            {
                Despawn(_activeEntries[i]);
            }

            _activeEntries.Clear();
        }

        private void HandleButtonDespawned(UIButton obj)
        {
            // Pool counterpart of Despawn: drops lambdas bound to the previous blueprint before
            // the button is reused.
            obj.OnClicked = null;
        }
    }
}
