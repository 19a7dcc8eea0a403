/*
 * Binds one bug-tracker issue to a clickable list row: SetIssue fills in the subject, the status
 * badge and the upvote count, and the row passes click, hover, select, deselect and submit events
 * to the public Action callbacks, each called with the issue that was last set. GetState reads the
 * "State" field. For a fixed issue that has a "Fixed in build" value, it compares that version
 * with Application.version and relabels the state as fixed in a previous or a future build. The
 * badge colour is then chosen from the resulting text. Hover and selection events share
 * RefreshBackgroundColor, which decides the row highlight. SetIssue should run before any event
 * fires, because until then every callback receives null.
 */
using System;
using System.Linq;
using Fennelia.BugReporter.YouTrack;
using SongsOfConquest.Client.InputManagement;
using SongsOfConquest.Client.UI;
using YouTrackSharp.Issues;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Menu.BugReporting.Windows
{
    public class BugReporterSearchResultEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, ISubmitHandler, IUISelectableHolder
    {
        /// <summary>
        /// These are lowercase so that they match as case labels in SetStatusBackgroundColor, which
        /// lowercases its input, when GetState returns them.
        /// </summary>
        public const string FixedInPreviousBuild = "fixed in previous build";
        public const string FixedInFutureBuild = "fixed in future build";

        /// <summary>
        /// Each callback is invoked with ?., so a callback that was never assigned is skipped
        /// silently.
        /// </summary>
        public Action<Issue> OnClicked;
        public Action<Issue> OnHoverEnter;
        public Action<Issue> OnHoverExit;
        public Action<Issue> OnSelected;
        public Action<Issue> OnDeselected;
        public Action<Issue> OnSubmitted;

        [SerializeField]
        private UIButton _button;
        [SerializeField]
        private UITextMesh _subjectText;
        [SerializeField]
        private UIImage _statusBackground;
        [SerializeField]
        private UITextMesh _statusText;
        [SerializeField]
        private UITextMesh _upVotesText;
        [SerializeField]
        private Image _backgroundImage;
        [SerializeField]
        private Selectable _gamepadSelectable;

        /// <summary>
        /// Only SetIssue assigns this field, and it is passed to every callback.
        /// </summary>
        private Issue _issue;
        private bool _hovered;
        private bool _selected;

        public Selectable GetSelectable()
        {
            return _gamepadSelectable;
        }

        private void OnEnable()
        {
            _button.OnClicked += HandleButtonClicked;
            _backgroundImage.color = Color.clear;
            var eventSystem = EventSystem.current;
            // Syncs the selection flag with the event system's current selection when the row is
            // enabled; the background cleared just above is not recomputed until the next hover or
            // selection event.
            _selected = eventSystem != null && eventSystem.currentSelectedGameObject == _gamepadSelectable.gameObject;
        }

        private void OnDisable()
        {
            _button.OnClicked -= HandleButtonClicked;
            // Reset on disable so the flag cannot carry over; OnEnable recomputes it from the
            // event system.
            _selected = false;
        }

        private void HandleButtonClicked()
        {
            OnClicked?.Invoke(_issue);
        }

        public void SetIssue(Issue issue)
        {
            _issue = issue;
            _subjectText.Text = issue.Summary;

            string state = GetState(issue);
            // A null or empty state hides the badge. Otherwise the badge shows the text, and its
            // colour is looked up from the trimmed text.
            if (string.IsNullOrEmpty(state))
            {
                _statusBackground.gameObject.SetActive(false);
            }
            else
            {
                _statusBackground.gameObject.SetActive(true);
                _statusText.Text = state;
                _statusBackground.SpriteColor = SetStatusBackgroundColor(state.Trim());
            }

            // A missing "Upvotes" field shows as 1.
            _upVotesText.text = GetUpVotes(issue).ToString();
        }

        public static string GetState(Issue issue)
        {
            // The field name match is case-sensitive, and the result is null when no "State" field
            // exists.
            string returnValue = issue.Fields.FirstOrDefault(x => x.Name == "State")?.AsString();

            // Only the value "fixed", in any letter case, triggers the version comparison.
            if (returnValue != null && returnValue.ToLower() == "fixed")
            {
                string fixedInVersion = GetFixedVersion(issue);

                if (!string.IsNullOrEmpty(fixedInVersion))
                {
                    var currentVersion = new YouTrackIssueRetriever.SemverVersion(Application.version);
                    var fixedInSemVer = new YouTrackIssueRetriever.SemverVersion(fixedInVersion);

                    // When neither comparison holds, the original State text such as "Fixed" is
                    // kept, and it still maps to the green fixed colour.
                    if (fixedInSemVer.IsGreaterThan(currentVersion))
                        returnValue = FixedInFutureBuild;
                    else if (fixedInSemVer.IsLesserThan(currentVersion))
                        returnValue = FixedInPreviousBuild;
                }
            }

            return returnValue;
        }

        private static string GetFixedVersion(Issue issue)
        {
            // Null when the field is absent, which makes GetState skip the version comparison.
            return issue.Fields.FirstOrDefault(x => x.Name == "Fixed in build")?.AsString() ?? null;
        }

        private int GetUpVotes(Issue issue)
        {
            return issue.Fields.FirstOrDefault(x => x.Name == "Upvotes")?.AsInt32() ?? 1;
        }

        private static Color SetStatusBackgroundColor(string statusText)
        {
            // Lowercasing makes the match case-insensitive. Any state not listed here, including
            // an unrecognised custom state, falls through to magenta.
            switch (statusText.ToLower())
            {
                case "submitted":
                    return new Color(0, 0.3f, 0.7f);

                case "verified":
                case "open":
                case "in progress":
                case "todo":
                case "reopened":
                    return new Color(0, 0.5f, 1);

                case "fixed":
                case "done":
                case FixedInPreviousBuild:
                    return new Color(0.3f, 1, 0);

                case FixedInFutureBuild:
                    return new Color(0.1f, 1, 0.3f);

                case "possibly fixed":
                    return new Color(0.1f, 0.6f, 0);

                case "can't reproduce":
                case "won't fix":
                case "incomplete":
                    return Color.red;

                case "duplicate":
                case "obsolete":
                case "closed":
                case "needs testing":
                    return Color.gray;

                default:
                    return Color.magenta;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _hovered = true;
            RefreshBackgroundColor();
            OnHoverEnter?.Invoke(_issue);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _hovered = false;
            RefreshBackgroundColor();
            OnHoverExit?.Invoke(_issue);
        }

        public void OnSelect(BaseEventData eventData)
        {
            _selected = true;
            RefreshBackgroundColor();
            OnSelected?.Invoke(_issue);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            _selected = false;
            RefreshBackgroundColor();
            OnDeselected?.Invoke(_issue);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            OnSubmitted?.Invoke(_issue);
        }

        private void RefreshBackgroundColor()
        {
            // Selection only highlights the row in gamepad mode; with no current input manager the
            // comparison is false, so only hover can highlight it.
            bool isGamepadSelected = _selected && (InputManagerStaticAccessUnsafe.Current?.CurrentInputMode ==
                                                   InputMode.Gamepad);
            // A highlighted row gets white at 10% alpha, and any other row is fully transparent.
            _backgroundImage.color = isGamepadSelected || _hovered ? new Color(1, 1, 1, 0.1f) : Color.clear;
        }
    }
}
