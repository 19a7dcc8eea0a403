/*
 * Fills one row of a post-adventure objective list, either from an Objective and a localization
 * handler or as a failed lose condition. SetObjective builds the row text from the localized name,
 * then a progress suffix chosen by progress type, then an optional-objective suffix. It then sets
 * the tick container, font and tick icon from whether the objective can be completed and how far
 * it has progressed. SetFailedLoseCondition instead shows the lose-condition icon with text the
 * caller has already localized, in the bad colour.
 */
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Objectives;
using UnityEngine;
using UnityEngine.UI;

namespace SongsOfConquest.Client.Menu
{
    public class PostAdventureMenuObjectiveEntry : MonoBehaviour
    {
        [SerializeField] private Image _objectiveIconTick;
        [SerializeField] private Image _loseConditionIcon;
        [SerializeField] private UITransform _objectiveTickContainer;
        [SerializeField] private UITextMesh _objectiveText;

        public void SetObjective(Objective objective, ILocalizationHandler localization)
        {
            _loseConditionIcon.gameObject.SetActive(false);

            // The name is both key and fallback, so an untranslated name shows as its raw key.
            string localizedObjectiveText = localization.TryGetText(objective.name, objective.name);

            string objectiveProgressText = string.Empty;

            switch (objective.progressType)
            {
                case ObjectiveProgressType.Fraction:
                    // With no progress text, the fallback pattern "{0}/{1}" is used, so current 3
                    // and max 5 would read "3/5".
                    objectiveProgressText = localization.TryGetText(
                        objective.progressText,
                        string.IsNullOrEmpty(objective.progressText) ? "{0}/{1}" : objective.progressText,
                        objective.currentValue,
                        objective.maxValue
                    );
                    // C# forbids falling through cases, so each branch jumps to the shared
                    // finishing code under None.
                    goto case ObjectiveProgressType.None;
                case ObjectiveProgressType.Percent:
                    // P0 formats a fraction as a whole percentage with the current culture's
                    // symbol, so 0.75 becomes 75 percent.
                    string percentage = string.Format("{0:P0}", objective.progress);
                    objectiveProgressText = localization.TryGetText(
                        objective.progressText,
                        string.IsNullOrEmpty(objective.progressText) ? "{0}" : objective.progressText,
                        percentage
                    );
                    goto case ObjectiveProgressType.None;
                case ObjectiveProgressType.Custom:
                    // Custom leaves the progress suffix empty and passes its text into the name's
                    // own localization instead, so it appears inside the name.
                    string text = localization.GetText(objective.progressText);
                    localizedObjectiveText = localization.TryGetText(objective.name, objective.name, text);
                    goto case ObjectiveProgressType.None;
                case ObjectiveProgressType.None:
                    string localizedOptionalText = string.Empty;

                    if (objective.optional)
                    {
                        localizedOptionalText = localization.GetText("Adventure/ObjectivesHUD/Optional");
                    }

                    // The progress suffix is added before the optional one, for example "Name
                    // (3/5) (Optional)".
                    if (!string.IsNullOrEmpty(objectiveProgressText))
                    {
                        localizedObjectiveText = $"{localizedObjectiveText} ({objectiveProgressText})";
                    }

                    if (!string.IsNullOrEmpty(localizedOptionalText))
                    {
                        localizedObjectiveText = $"{localizedObjectiveText} ({localizedOptionalText})";
                    }

                    // Objectives that cannot be completed hide the tick box and use the secondary
                    // style.
                    _objectiveTickContainer.Active = objective.canBeCompleted;

                    if (!objective.canBeCompleted)
                    {
                        _objectiveText.FontType = FontType.ButtonStandard;
                        _objectiveText.FontColor = FontColor.SecondaryDark;
                    }
                    else
                    {
                        _objectiveText.FontColor = FontColor.GoodDark;
                    }

                    _objectiveText.Text = localizedObjectiveText;

                    // The tick icon appears only once progress reaches 1.
                    _objectiveIconTick.gameObject.SetActive(objective.progress >= 1f);
                    return;
                default:
                    // Any progress type not handled above throws here.
                    throw new System.NotImplementedException($"Missing implementation for {objective.progressType}");
            }
        }

        public void SetFailedLoseCondition(string localizedText)
        {
            _loseConditionIcon.gameObject.SetActive(true);

            _objectiveTickContainer.Active = false;
            _objectiveText.Text = localizedText;
            _objectiveText.FontColor = FontColor.BadDark;

            _objectiveIconTick.gameObject.SetActive(false);
        }
    }
}
