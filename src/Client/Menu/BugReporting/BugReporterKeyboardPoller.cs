/*
 * Opens the main menu's bug reporter when B is pressed three times in quick succession. A counter
 * loses 2 per second and gains 1 per press, and it opens the reporter once it goes above 2. For
 * example, presses at 0, 0.2 and 0.4 seconds give 1, then 1.6, then 2.2, which opens the reporter
 * and resets the counter.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Zenject;

#nullable enable

namespace SongsOfConquest.Client.Menu.BugReporting
{
    public class BugReporterKeyboardPoller : ITickable
    {
        private IMenuSystemManager _menuSystemManager;
        private readonly ILog _log;
        private float _shortCutPresses;

        public BugReporterKeyboardPoller(IMenuSystemManager menuSystemManager, ILog log)
        {
            _menuSystemManager = menuSystemManager;
            _log = log;
        }

        public void Tick()
        {
            // The decay is applied before a new press is counted and is floored at zero, so
            // waiting a long time never banks negative credit.
            _shortCutPresses -= Time.deltaTime * 2f;

            if (_shortCutPresses < 0)
                _shortCutPresses = 0;

            if (Keyboard.current?.bKey.wasPressedThisFrame ?? false)
                _shortCutPresses += 1f;

            if (_shortCutPresses > 2f)
            {
                _log.Info("Bug Reporting Shortcut Pressed (b+b+b)");
                // Null checks let the shortcut do nothing when no manager or main menu is present.
                _menuSystemManager?.Main?.ShowBugReporter(false);
                _shortCutPresses = 0f;
            }
        }
    }
}
