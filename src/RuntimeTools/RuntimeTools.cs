/*
 * Catches exceptions logged through Unity and turns the first one into an on-screen prompt to file
 * a bug report. ExceptionDetector listens to Unity's log callback, stores the first exception and
 * hands its text to the bug reporter, then raises OnFirstException before OnException for that
 * first exception and only OnException for later ones. ExceptionDetectorMenu subscribes to both
 * events: the first exception opens a question dialog and is written to the console, and in the
 * editor later exceptions are also written to the console with a running number. The installer
 * binds both only on non-console platforms, and the menu is created eagerly so that it subscribes
 * at startup.
 */
using Fennelia.Utilities;
using SongsOfConquest.Client.Menu;
using SongsOfConquest.Client.Menu.BugReporting;
using SongsOfConquest.Client.Menu.Controller;
using SongsOfConquest.Client.Menu.Popup;
using SongsOfConquest.SocialPlatforms;
using System;
using UnityEngine;
using Zenject;

namespace RuntimeTools
{
    /// <summary>
    /// Only the first exception is kept; later ones are passed through OnException but never
    /// stored.
    /// </summary>
    public class ExceptionDetector : IExceptionDetector, IDisposable
    {
        private readonly IBugReporter _bugReporter;

        public Action<ExceptionDetectorMessage> OnFirstException { get; set; }
        public Action<ExceptionDetectorMessage> OnException { get; set; }

        private bool _hasDetectedException = false;
        private ExceptionDetectorMessage _firstMessage;

        /// <summary>
        /// Returns the first exception seen, not the latest; msg is default and the result false
        /// until any exception has been logged.
        /// </summary>
        public bool TryGetException(out ExceptionDetectorMessage msg)
        {
            if (_hasDetectedException == false)
            {
                msg = default;
                return false;
            }
            msg = _firstMessage;
            return true;
        }

        public ExceptionDetector(IBugReporter bugReporter)
        {

            _bugReporter = bugReporter;
            // Stays subscribed until Dispose removes this handler; binding through the interfaces
            // lets the container call Dispose.
            Application.logMessageReceived += HandleMessageReceived;
        }

        private void HandleMessageReceived(string condition, string stacktrace, LogType type)
        {
            // Errors, warnings and asserts are ignored; only LogType.Exception reaches the events.
            if (type != LogType.Exception)
            {
                return;
            }

            ExceptionDetectorMessage newMessage = new ExceptionDetectorMessage
            {
                condition = condition,
                stacktrace = stacktrace
            };

            // The flag is set only after both events run, so on the first exception both handlers
            // see it as the first; ExceptionDetectorMenu relies on that to number its console
            // output.
            if (_hasDetectedException == false)
            {
                _firstMessage = newMessage;
                _bugReporter.SetExceptionStackTrace(_firstMessage.condition + "\n" + _firstMessage.stacktrace);
                OnFirstException?.Invoke(newMessage);
            }

            OnException?.Invoke(newMessage);
            _hasDetectedException = true;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= HandleMessageReceived;
        }
    }

    public static class ExceptionDetectorInstaller
    {
        public const string EDITOR_PATH = "ExceptionDetector";

        public static void InstallBindings(DiContainer container)
        {
            // On console platforms nothing is bound, so no exception prompt appears there.
            if (!PlatformEnumExtensions.Includes(PlatformMask.Consoles, PlatformInstaller.PlatformInformation.Platform))
            {
                container.BindInterfacesTo<ExceptionDetector>().AsSingle();
                // NonLazy makes the container build the menu right away; otherwise nothing would
                // request it and it would never subscribe.
                container.BindInterfacesTo<ExceptionDetectorMenu>().AsSingle().NonLazy();
                container.BindExecutionOrder<ExceptionDetector>(99999);
            }
        }
    }

    public partial class ExceptionDetectorMenu : IDisposable
    {
        private readonly IExceptionDetector _exceptionDetector;
        private readonly IMenuSystem _menuSystem;

        private int _exceptionCounter = 0;

        public ExceptionDetectorMenu(IExceptionDetector exceptionDetector, IMenuSystem menuSystem)
        {
            _exceptionDetector = exceptionDetector;
            _menuSystem = menuSystem;

            _exceptionDetector.OnFirstException += HandleFirstException;
            _exceptionDetector.OnException += HandleOtherExceptions;
        }

        /// <summary>
        /// This runs before HandleOtherExceptions for the same exception, so _exceptionCounter is
        /// still 0 here and the console line reads "[Exception number 1]".
        /// </summary>
        private void HandleFirstException(ExceptionDetectorMessage message)
        {
            var parsedStackTraceMesssage = GenerateStackTraceMessage(message.condition, message.stacktrace);
            var formattedMessage = _menuSystem.Localization.GetText("Debug/ExceptionDetector/Message") + "\n\n" + parsedStackTraceMesssage;

            // The console copy is built again with hyperlinks enabled, while the dialog uses the
            // plain version built above.
            LogForConsole(GenerateStackTraceMessage(message.condition, message.stacktrace, true), _exceptionCounter);

            _menuSystem.AskQuestion(_menuSystem.Localization.GetText("Debug/ExceptionDetector/Header"), formattedMessage, _menuSystem.Localization.GetText("Common/BugReporter/SubmitButton"), _menuSystem.Localization.GetText("Debug/ExceptionDetector/Continue")).Wait(response =>
            {
                // Only the submit choice opens the bug reporter; choosing continue just closes the
                // dialog.
                if (response.Success)
                {
                    _menuSystem.ShowBugReporter(true);
                }
            });
        }

        private void LogForConsole(string parsedStackTraceMessage, int exceptionNumber)
        {
            var message = parsedStackTraceMessage;
            // The <hl> markers from GenerateStackTraceMessage become orange colour tags, and the
            // size tags are removed for the console.
            message = message.Replace("<hl>", "<color=orange>");
            message = message.Replace("</hl>", "</color>");

            message = message.Replace("<size=80%>", string.Empty);
            message = message.Replace("</size>", string.Empty);

            Debug.LogError($"[Exception number {exceptionNumber+1}]: {message}");
        }

        private string GenerateStackTraceMessage(string condition, string fullStackTrace, bool addHyperlinks = false)
        {
            // For "NullReferenceException: Object reference not set" the type is
            // "NullReferenceException" and the message is " Object reference not set" before
            // trimming; any text after a second colon is dropped.
            string[] conditionParts = condition.Split(':');
            string exceptionType = conditionParts[0];
            string exceptionMessage = conditionParts.Length > 1 ? conditionParts[1] : string.Empty;

            string[] stackLines = fullStackTrace.Split('\n');
            string primaryLocation = ExtractLocationFromStackTraceLine(stackLines[0], addHyperlinks);

            string parsedText = $"<hl>{exceptionType}</hl> in {primaryLocation}. \n(<i>{exceptionMessage.Trim()}</i>)";

            string secondaryLocations = string.Empty;
            const int MAX_STACK_DEPTH = 5;

            // Starting at 1 with MAX_STACK_DEPTH 5 adds at most four further frames, shown grey
            // and smaller; blank lines inside that range are skipped.
            for (int i = 1; i < stackLines.Length && i < MAX_STACK_DEPTH; i++)
            {
                string lineTrimmed = stackLines[i].Trim();
                if (string.IsNullOrEmpty(lineTrimmed) == false)
                {
                    secondaryLocations += $"<color=grey><size=80%><i>({ExtractLocationFromStackTraceLine(lineTrimmed, addHyperlinks)})</i></size></color>\n";
                }
            }

            if (string.IsNullOrEmpty(secondaryLocations) == false)
            {
                parsedText += "\n\n" + secondaryLocations;
            }

            return parsedText;
        }

        public void Dispose()
        {
            _exceptionDetector.OnFirstException -= HandleFirstException;
            _exceptionDetector.OnException -= HandleOtherExceptions;
        }

        private void HandleOtherExceptions(ExceptionDetectorMessage message)
        {
            if (Application.isEditor)
            {
                // The first exception reaches here while the counter is 0 and has already been
                // logged by HandleFirstException, so it is skipped; the second exception arrives
                // with the counter at 1 and is logged as number 2.
                if(_exceptionCounter > 0)
                {
                    LogForConsole(GenerateStackTraceMessage(message.condition, message.stacktrace,true), _exceptionCounter);
                }
            }

            // The counter goes up for every exception, also outside the editor, so it holds how
            // many exceptions have been seen.
            _exceptionCounter++;


        }
    }
    }
