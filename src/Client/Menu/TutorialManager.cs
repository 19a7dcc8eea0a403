/*
 * Decides whether a tutorial should appear and tracks per-tutorial show counts in player prefs,
 * under keys built from the tutorial type's integer value. Each call looks up the entry for the
 * current input mode, gamepad type and platform through the manifest, so content and delay follow
 * the live input state. ShowTutorial applies the enabled flag, scene state, delay and input-mode
 * filters, increments the count and opens the menu. It also remembers which tutorial is current so
 * ForceHide can reset that tutorial's count. HasBeenShown and MarkAsShown read and write the same
 * counter that ShowTutorial uses.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu.Loading;
using System;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.SocialPlatforms;
using ITutorialManager = SongsOfConquest.Client.Menu.ITutorialManager;

namespace SongsOfConquest.Client.Menu
{
    public class TutorialManager : ITutorialManager
    {
        private const string TutorialShownPlayerPrefKeyPrefix = "TutorialShown_";
        private const string TutorialsEnabledPlayerPrefKey = "TutorialsEnabled";

        private readonly ITutorialMenu _tutorialMenu;
        private readonly IPlayerPrefs _playerPrefs;
        private readonly IInputManager _inputManager;
        private readonly ITutorialManifest _tutorialManifest;
        private readonly PlatformInformation _platformInformation;
        private readonly ISceneLoader _sceneLoader;
        private TutorialType _currentTutorial;

        public TutorialManager(ITutorialMenu tutorialMenu, IPlayerPrefs playerPrefs, IInputManager inputManager, ITutorialManifest tutorialManifest, PlatformInformation platformInformation, ISceneLoader sceneLoader)
        {
            _tutorialMenu = tutorialMenu;
            _playerPrefs = playerPrefs;
            _inputManager = inputManager;
            _tutorialManifest = tutorialManifest;
            _platformInformation = platformInformation;
            _sceneLoader = sceneLoader;
        }

        public bool TutorialsEnabled
        {
            // A missing key reads as enabled, so tutorials are on by default.
            get => _playerPrefs.GetInt(TutorialsEnabledPlayerPrefKey, 1) == 1;
            set => _playerPrefs.SetInt(TutorialsEnabledPlayerPrefKey, value ? 1 : 0);
        }

        public bool HasBeenShown(TutorialType tutorialType)
        {
            // Disabled tutorials count as already shown, while a type with no entry counts as not
            // shown.
            if(!TutorialsEnabled)
            {
                return true;
            }

            if(TryGetEntry(tutorialType, out ITutorialEntry entry))
            {
                int showCount = _playerPrefs.GetInt(GetPlayerPrefKey(tutorialType), 0);
                // The count must exceed Delay, e.g. with Delay 2 a count of 3 is needed.
                return showCount > entry.Delay;
            }

            return false;
        }

        public Async ShowTutorial(TutorialType tutorialType, bool forceShow = false)
        {
            if(!TryGetEntry(tutorialType, out ITutorialEntry entry))
            {
                throw new ArgumentOutOfRangeException(nameof(tutorialType), "Missing implementation for tutorial type");
            }

            string playerPrefsKey = GetPlayerPrefKey(tutorialType);
            int showCount = _playerPrefs.GetInt(playerPrefsKey, 0);
            if(!forceShow)
            {
                if(!TutorialsEnabled || _sceneLoader.State != SceneLoaderState.LoadedSuccessfully)
                {
                    return Async.MakePrecompleted();
                }


                if(showCount > entry.Delay)
                {
                    return Async.MakePrecompleted();
                }

                // Any mode other than Controller is treated as keyboard for the mask check.
                if(_inputManager.CurrentInputMode != InputMode.Controller
                   && !entry.ShowForInputModes.Contains(InputMode.Keyboard))
                {
                    return Async.MakePrecompleted();
                }

                if(_inputManager.CurrentInputMode == InputMode.Controller
                   && !entry.ShowForInputModes.Contains(InputMode.Controller))
                {
                    return Async.MakePrecompleted();
                }

                // Attempts during the delay only bump the count. With Delay 2 the first two calls
                // store 1 and 2; the third finds 2, falls through, stores 3 and opens the menu,
                // and later calls stop at the check above.
                if(showCount < entry.Delay)
                {
                    _playerPrefs.SetInt(playerPrefsKey, showCount + 1);
                    return Async.MakePrecompleted();
                }
            }

            // The count is capped at 255, and a forced show also increments it.
            if(showCount < byte.MaxValue)
            {
                _playerPrefs.SetInt(playerPrefsKey, showCount + 1);
            }

            // Only one tutorial is shown at a time, so an open one is closed first.
            if(_tutorialMenu.IsOpen)
            {
                _tutorialMenu.Close();
            }

            _currentTutorial = tutorialType;
            return _tutorialMenu.Open(tutorialType);
        }
        
        public void MarkAsShown(TutorialType tutorialType)
        {
            if(HasBeenShown(tutorialType))
            {
                return;
            }

            if(!TryGetEntry(tutorialType, out ITutorialEntry entry))
            {
                return;
            }

            // Sets the count just past the delay, the lowest value HasBeenShown accepts.
            int showCount = entry.Delay + 1;
            _playerPrefs.SetInt(GetPlayerPrefKey(tutorialType), showCount);
        }

        public void ForceHide()
        {
            if(!_tutorialMenu.IsOpen)
            {
                return;
            }

            // Zeroing the count means the hidden tutorial is offered again on the next
            // ShowTutorial.
            _playerPrefs.SetInt(GetPlayerPrefKey(_currentTutorial), 0);
            _tutorialMenu.Close();
        }

        public void ResetTutorials()
        {
            // Resets every enum value, including types with no manifest entry; the enabled flag is
            // left unchanged.
            foreach(TutorialType tutorialType in Enum.GetValues(typeof(TutorialType)))
            {
                _playerPrefs.SetInt(GetPlayerPrefKey(tutorialType), 0);
            }
        }

        public bool IsTutorialShowing => _tutorialMenu.IsOpen;

        private bool TryGetEntry(TutorialType tutorialType, out ITutorialEntry entry)
        {
            entry = _tutorialManifest.GetEntry((ushort)tutorialType, _inputManager.CurrentInputMode, _inputManager.CurrentGamepadType, _platformInformation.Platform);
            return entry != null;
        }

        private string GetPlayerPrefKey(TutorialType tutorial)
        {
            return TutorialShownPlayerPrefKeyPrefix + (int)tutorial;
        }
    }
}
