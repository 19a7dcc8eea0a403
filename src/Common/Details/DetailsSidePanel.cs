/*
 * Fills a side panel from a DetailsSidePanelDescription. Initialize writes the title and
 * description text, shows the icon container only when the description has an icon, and uses that
 * same test to choose the title styling and the title background sprite. CanvasGroup and
 * RectTransform are exposed for code that fades or places the panel.
 */
using SongsOfConquest.Client.UI;
using UnityEngine;

namespace SongsOfConquest.Common.Details {
	/// <summary>
	/// Panel that is spawn outside the menu and contain additional description.
	/// </summary>
	public class DetailsSidePanel : MonoBehaviour {
		/// <summary>
		/// Text reference for the title label.
		/// </summary>
		[SerializeField] UITextMesh _titleText;
		
		/// <summary>
		/// Text reference for the description label.
		/// </summary>
		[SerializeField] UITextMesh _descriptionText;
		
		/// <summary>
		/// Canvas reference to do some transparent effect.
		/// </summary>
		[SerializeField] CanvasGroup _canvasGroup;
		
		/// <summary>
		/// Icon reference.
		/// </summary>
		[SerializeField] UIImage _image;
		
		/// <summary>
		/// Container gameObject of the icon.
		/// </summary>
		[SerializeField] GameObject _imageParent;

		/// <summary>
		/// Background gameObject reference to setup itself active.
		/// </summary>
		[SerializeField] GameObject _isActiveContainer;

		/// <summary>
		/// Main <see cref="RectTransform"/>.
		/// </summary>
		[SerializeField] RectTransform _rectTransform;
		
		/// <summary>
		/// Background reference.
		/// </summary>
		[SerializeField] UIImage _titleBackground;
		
		/// <summary>
		/// Sprite for Trait title background.
		/// </summary>
		[SerializeField] Sprite _traitTitleSprite;
		
		/// <summary>
		/// Sprite for Ability title background.
		/// </summary>
		[SerializeField] Sprite _abilityTitleSprite;

		/// <summary>
		/// Exposed component.
		/// </summary>
		public CanvasGroup CanvasGroup => _canvasGroup;
		/// <summary>
		/// Exposed component.
		/// </summary>
		public RectTransform RectTransform => _rectTransform;

		/// <summary>
		/// Main initialization method
		/// </summary>
		/// <param name="description"><see cref="DetailsSidePanelDescription"/> to initialize setting values from.</param>
		public void Initialize(DetailsSidePanelDescription description) {
			// Uses UnityEngine.Object's implicit bool conversion, which is false for a null or
			// destroyed sprite. Every other choice in this method depends on this one flag.
			bool hasIcon = description.Icon;
			// With an icon, the title gets Highlight styling and the ability background sprite.
			// Without one, it gets Sand styling and the trait background sprite.
			_titleText.Text = hasIcon ? description.Title.Highlight() : description.Title.Sand();
			_descriptionText.Text = description.Description;
			_image.Sprite = description.Icon;
			_imageParent.SetActive(hasIcon);
			_titleBackground.Sprite = hasIcon ? _abilityTitleSprite : _traitTitleSprite;
			_isActiveContainer.SetActive(description.IsActive);
		}
	}
}
