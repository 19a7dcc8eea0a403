/*
 * Shows one HUD row for either a single objective or several objectives that share a group name,
 * held together in one list. Objectives enter through AddObjective. UpdateObjective applies an
 * update to the stored objective and compares the overall progress before and after to show, hide
 * or animate the tick. It then calls RefreshText, which rebuilds the label and the group tooltip.
 * Setting Active to false clears the list and restores the row's colours before the container is
 * hidden, so the pooled row can be filled again later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.Localization;
using SongsOfConquest.Common.Objectives;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure.UI
{
	/// <summary>
	/// Objective item that is used by the HUD element to display information about the player's objectives.
	/// </summary>
	public class ObjectivesHUDEntry : IObjectivesHUDEntry, SongsOfConquest.Client.UI.IPoolable
	{
		/// <summary>
		/// References to the row's UI pieces, handed in through the injected constructor.
		/// </summary>
		[System.Serializable]
		public class Settings
		{
			public GameObject    Container;
			public Image         ObjectiveIconFrame;
			public Image         ObjectiveIconTick;
			public Image         Icon;
			public UITransform   ObjectiveTickContainer;
			public UITextMesh    ObjectiveText;
		}

		[Inject] private ILocalizationHandler  _localizationHandler;
		/// <summary>
		/// The tooltip details built in RefreshTooltip keep a reference to this same list rather
		/// than a copy of it.
		/// </summary>
		private List<Objective>                _objectives;
		private Settings                       _settings;

		[Inject]
		public ObjectivesHUDEntry(Settings settings)
		{
			_settings   = settings;
			_objectives = new List<Objective>(1);
		}
		
		public bool Active
		{
			get => _settings.Container.activeSelf;
			// The reset runs before hiding, so a deactivated entry holds no objectives and its
			// alpha values are back at 1.
			set {
				if (!value)
				{
					// Reset the container when setting it to inactive state.
					ResetEntry();
				}
				_settings.Container.SetActive(value);
			}
		}
		/// <summary>
		/// A single objective reports its own fraction, while a group reports the share of members
		/// at 1 or more; for example, 2 of 3 done gives 0.67, so a group reaches 1 only when every
		/// member is done.
		/// </summary>
		private float Progress => _objectives.Count == 1 ? _objectives[0].progress : _objectives.Count(o => o.progress >= 1f) / (float) _objectives.Count;
		public  int   ObjectivesCount => _objectives.Count;
		/// <summary>
		/// All over an empty list returns true, whereas the lose and optional flags need just one
		/// matching member each.
		/// </summary>
		public  bool  CanBeCompleted => _objectives.All(o => o.canBeCompleted);
		public  bool  IsLoseCondition => _objectives.Any(o => o.isLoseCondition);
		public  bool  IsOptional => _objectives.Any(o => o.optional);

		public bool HandlesObjective(Objective objective)
			=> _objectives.Any(o => o.identifier == objective.identifier);
		
		/// <summary>
		/// A null or empty group name never matches, so objectives without a group always get their
		/// own entry.
		/// </summary>
		public bool HandlesObjectiveGroup(string groupName)
			=> !string.IsNullOrEmpty(groupName) && _objectives.Any(o => o.objectiveGroup == groupName);

		/// <summary>
		/// No duplicate check is made here, and RemoveObjective drops every held objective with a
		/// matching identifier.
		/// </summary>
		public void AddObjective(Objective objective)
		{
			_objectives.Add(objective);
		}

		public void RemoveObjective(Objective objective)
		{
			_objectives.RemoveAll(o => o.identifier == objective.identifier);
		}

		/// <summary>
		/// First throws if no held objective has the update's identifier, so only objectives for
		/// which HandlesObjective is true can be passed.
		/// </summary>
		public void UpdateObjective(Objective update)
		{
			// Progress is read before CopyTo and again after it, so the tick reacts only when the
			// update crosses the 1 threshold, for example a group moving from 1/2 to 2/2.
			float preProgress = Progress;
			Objective oldObjective = _objectives.First(o => o.identifier == update.identifier);
			update.CopyTo(oldObjective);

			if (preProgress < 1f && Progress >= 1f)
			{
				// Objective completed.
				SetComplete(true, true);
			}

			if (preProgress >= 1f && Progress < 1f)
			{
				// Objective no longer complete.
				SetComplete(false, true);
			}

			// A lone objective whose current and max values are both 0 counts as done and gets its
			// tick without animation, which is the same rule the group tooltip uses for its marks.
			if (_objectives.Count == 1 && _objectives[0].currentValue == 0 && _objectives[0].maxValue == 0)
			{
				SetComplete(true, false);
			}
			
			RefreshText();
		}

		public void RefreshText()
		{
			RefreshTooltip();
			SetNameAndProgress(
				GetLocalizedName(),
				GetLocalizedProgressText(),
				GetLocalizedOptionalText(),
				CanBeCompleted,
				IsLoseCondition
			);
		}

		/// <summary>
		/// The group name is read from the first objective only, and an empty list makes this index
		/// throw.
		/// </summary>
		private void RefreshTooltip()
		{
			if (!string.IsNullOrEmpty(_objectives[0].objectiveGroup))
			{
				_settings.ObjectiveText.SetDetails(new ObjectiveGroupDetails { Objectives = _objectives });
			}
			else
			{
				_settings.ObjectiveText.SetDetails(null);
			}
		}
		
		private string GetLocalizedName()
		{
			if (!string.IsNullOrEmpty(_objectives[0].objectiveGroup))
			{
				return GetLocalizedNameObjectiveGroup();
			}
			
			return GetLocalizedNameSingleObjective();
		}

		private string GetLocalizedNameSingleObjective()
		{
			var objective = _objectives[0];
			// For COUNT_TEXT, the localized progress text is passed into the name string as a
			// format argument instead of being shown in parentheses.
			if (objective.progressType == ObjectiveProgressType.COUNT_TEXT)
			{
				string text = _localizationHandler.GetText(objective.progressText);
				// The key itself is passed as the second argument.
				return _localizationHandler.TryGetText(objective.name, objective.name, text);
			}

			return _localizationHandler.TryGetText(objective.name, objective.name);
		}

		private string GetLocalizedNameObjectiveGroup()
		{
			// We use the group's name; we will have more information about individual objectives in tooltip.
			return _localizationHandler.TryGetText(_objectives[0].objectiveGroup, _objectives[0].objectiveGroup);
		}

		private string GetLocalizedProgressText()
		{
			if (_objectives.Count == 1)
			{
				return GetLocalizedProgressTextSingleObjective();
			}
			
			return GetLocalizedProgressTextObjectiveGroup();
		}

		private string GetLocalizedProgressTextSingleObjective()
		{
			var objective = _objectives[0];
			switch (objective.progressType)
			{
				case ObjectiveProgressType.COUNT:
					// With no progressText, the default format shows, for example, 3 of 5 as
					// "3/5".
					return _localizationHandler.TryGetText(
						objective.progressText,
						string.IsNullOrEmpty(objective.progressText) ? "{0}/{1}" : objective.progressText,
						objective.currentValue,
						objective.maxValue
					);
				case ObjectiveProgressType.PERCENTAGE:
					// P0 gives a whole percentage, so 0.5 becomes 50 with a percent sign placed
					// according to the current culture.
					string percent = $"{objective.progress:P0}";
					return _localizationHandler.TryGetText(
						objective.progressText,
						string.IsNullOrEmpty(objective.progressText) ? "{0}" : objective.progressText,
						percent
					);
				// Any other type returns empty text, so SetNameAndProgress adds no progress
				// parentheses.
				default:
					return string.Empty;
			}
		}

		private string GetLocalizedProgressTextObjectiveGroup()
		{
			// Where an objective group is more than one objective, we do not want to show more detailed progress
			// information in the group header. Instead, we show progress as the number of completed objectives/total
			// objectives in this group. 
			int completedObjectives = _objectives.Count(o => o.progress >= 1f);
			return $"{completedObjectives}/{_objectives.Count}";
		}

		private string GetLocalizedOptionalText()
		{
			if (!IsOptional)
			{
				return string.Empty;
			}
			
			return _localizationHandler.GetText("Adventure/ObjectivesHUD/Optional");
		}

		/// <summary>
		/// Undoes the 0.4 fade that SetComplete's animation applies, and hides the tick and the
		/// lose icon.
		/// </summary>
		private void ResetEntry()
		{
			_objectives.Clear();
			_settings.ObjectiveIconTick.gameObject.SetActive(false);
			Color frameColour = _settings.ObjectiveIconFrame.color;
			frameColour.a = 1f;
			_settings.ObjectiveIconFrame.color = frameColour;
			_settings.ObjectiveIconTick.color = frameColour;
			Color textColour = _settings.ObjectiveText.color;
			textColour.a = 1f;
			_settings.ObjectiveText.color = textColour;
			_settings.Icon.gameObject.SetActive(false);
		}

		/// <summary>
		/// The tick is switched on or off at once. Only the animated path scales it from 10x down
		/// to 1 over 0.3 seconds and then dims the frame, tick and text to alpha 0.4.
		/// </summary>
		private void SetComplete(bool isComplete, bool animate)
		{
			_settings.ObjectiveIconTick.gameObject.SetActive(isComplete);
			if (!animate)
			{
				return;
			}

			_settings.ObjectiveIconTick.transform.localScale = Vector3.one * 10;
			_settings.ObjectiveIconTick.transform
			        .DOScale(1f, 0.3f)
			        .SetEase(Ease.OutBack)
			        .OnComplete(() =>
			        {
				        Color frameColour = _settings.ObjectiveIconFrame.color;
				        frameColour.a = 0.4f;
				        _settings.ObjectiveIconFrame.color = frameColour;
				        _settings.ObjectiveIconTick.color = frameColour;
				        
				        Color textColour = _settings.ObjectiveText.color;
				        textColour.a = 0.4f;
				        _settings.ObjectiveText.color = textColour;
			        });
		}

		private void SetNameAndProgress(
			string localizedName,
			string localizedProgress,
			string localizedOptional,
			bool   canBeCompleted,
			bool   isLoseCondition
		)
		{
			// For example, "Hold Town", "1/3" and "Optional" become "Hold Town (1/3) (Optional)".
			if (!string.IsNullOrEmpty(localizedProgress))
			{
				localizedName   = localizedName + " (" + localizedProgress + ")";
			}
			if (!string.IsNullOrEmpty(localizedOptional))
			{
				localizedName   = localizedName + " (" + localizedOptional + ")";
			}
			// The tick area is shown only for objectives that can be completed and are not lose
			// conditions.
			_settings.ObjectiveTickContainer.Active = canBeCompleted && !isLoseCondition;
			_settings.Icon.gameObject.SetActive(isLoseCondition);
			// A lose condition takes precedence, so it shows in red even when it cannot be
			// completed.
			if (isLoseCondition)
			{
				_settings.ObjectiveText.FontType = FontType.FONT_YELLOW_MENU_SUBHEADER_DARK_SERIF_24_EAVE_BROWN;
				_settings.ObjectiveText.FontColor = FontColor.UNITY_RED;
			}
			else if (!canBeCompleted)
			{
				_settings.ObjectiveText.FontType = FontType.FONT_YELLOW_MENU_SUBHEADER_DARK_SERIF_24_EAVE_BROWN;
				_settings.ObjectiveText.FontColor = FontColor.GRAY_92;
			}
			else
			{
				_settings.ObjectiveText.FontType = FontType.FONT_BUTTON_NORMAL_30_EAVE_BROWN;
				_settings.ObjectiveText.FontColor = FontColor.DARK_GRAY_2;
			}
			_settings.ObjectiveText.Text = localizedName;
		}

		public void MakeLastSibling()
		{
			_settings.Container.transform.SetAsLastSibling();
		}
		
		public void MakeFirstSibling()
		{
			_settings.Container.transform.SetAsFirstSibling();
		}
	}
}
