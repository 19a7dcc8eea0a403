/*
 * Shows one build-on-site action as a menu entry: the blueprint's portrait and localized name,
 * greyed out when the action cannot execute. Clicks and double clicks are passed on through
 * OnClicked and OnDoubleClicked with this button as the argument. The background alpha fades
 * between four levels set by hover and selection state. Button events are hooked in OnEnable and
 * unhooked in OnDisable.
 */
using SongsOfConquest.Client.Gamestate;
using SongsOfConquest.Client.UI;
using SongsOfConquest.Common.GameActions;
using SongsOfConquest.Common.Localization;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace SongsOfConquest.Client.Adventure
{
	public class BuildMenuButton : MonoBehaviour
	{
		[SerializeField] private UIButton _button;
		[SerializeField] private UITextMesh _name;
		[SerializeField] private UIImage _icon;
		[SerializeField] private Material _disabledMaterial;

		[SerializeField] private Image _background;
		[Inject] private IClientAdventureFacade _facade;
		[Inject] private ILocalizationHandler _localization;

		/// <summary>
		/// The four alpha levels cover neutral and hovered, each with an unselected and a selected
		/// variant; _isSelected picks the variant.
		/// </summary>
		private float _hoveredAlpha = 0.12f;
		private float _hoveredSelectedAlpha = 0.25f;
		private float _neutralAlpha = 0.04f;
		private float _neutralSelectedAlpha = 0.16f;

		private bool _isSelected;

		public System.Action<BuildMenuButton> OnClicked { get; set; }
		public System.Action<BuildMenuButton> OnDoubleClicked { get; set; }

		public BuildOnBuildSiteAction BuildAction { get; private set; }

		/// <summary>
		/// Every subscription here is removed in OnDisable, so repeated enable and disable cycles
		/// never stack handlers.
		/// </summary>
		private void OnEnable()
		{
			_button.OnClicked += HandleClicked;
			_button.OnDoubleClicked += HandleDoubleClicked;
			_button.OnHoverEnter += HandleHoverEnter;
			_button.OnHoverExit += HandleHoverExit;
		}

		private void HandleHoverExit(IUIButton obj)
		{
			_background.CrossFadeAlpha(_isSelected ? _neutralSelectedAlpha : _neutralAlpha, 0.1f, true);
		}

		private void HandleHoverEnter(IUIButton obj)
		{
			// Hover-in fades in 0.03s, faster than the 0.1s hover-out.
			_background.CrossFadeAlpha(_isSelected ? _hoveredSelectedAlpha : _hoveredAlpha, 0.03f, true);
		}

		private void OnDisable()
		{
			_button.OnHoverEnter -= HandleHoverEnter;
			_button.OnHoverExit -= HandleHoverExit;
			_button.OnClicked -= HandleClicked;
			_button.OnDoubleClicked -= HandleDoubleClicked;
		}

		private void HandleDoubleClicked()
		{
			OnDoubleClicked.SafeInvoke(this);
		}

		private void HandleClicked()
		{
			OnClicked.SafeInvoke(this);
		}

		public void SetSelected()
		{
			_isSelected = true;
			// This sets the non-hovered selected level even if the pointer is over the button.
			_background.CrossFadeAlpha(_neutralSelectedAlpha, 0.02f, true);
		}

		public void SetDeSelected()
		{
			_isSelected = false;
			_background.CrossFadeAlpha(_neutralAlpha, 0.1f, true);
		}

		public void SetAction(BuildOnBuildSiteAction action)
		{
			// A zero duration resets the background immediately, with no fade.
			_background.CrossFadeAlpha(_neutralAlpha, 0, true);
			BuildAction = action;
			// This single result drives both the icon material and the name colour.
			bool canExecute = BuildAction.CanExecute();
			var def = _facade.MapEntities.GetBlueprint(action.BuildingBlueprintId);
			_icon.Sprite = def.Portrait;
			_icon.Material = canExecute ? null : _disabledMaterial;
			var fonts = FontManifest.Load();
			_name.Text = _localization
				.GetText(def.NameKey)
				.Color(canExecute ? fonts.GetColor(FontColor.Black) : fonts.GetColor(FontColor.BlackTransparent));
		}
	}
}
