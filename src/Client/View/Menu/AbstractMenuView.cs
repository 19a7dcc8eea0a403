/*
 * Menu view base that shows and hides through the CanvasGroup's alpha, raycast blocking and
 * interactivity rather than by deactivating the object, so IsVisible, which reads activeSelf,
 * stays true while hidden. Subclasses get OnShown and OnHidden from both Show and Hide and from
 * Unity's enable and disable.
 */
using UnityEngine;

namespace SongsOfConquest.Client.View.Menu {
	public abstract class AbstractMenuView : AbstractMenuComponentView, IMenuView {
		public virtual bool IsVisible {
			get { return gameObject.activeSelf; }
		}

		public bool ShowOnStart {
			get { return _showOnStart; }
		}
		
		public virtual bool CanQueue {
			get { return true; }
		}

		[SerializeField] private bool _showOnStart;

		public virtual void Hide() {
			var cg = gameObject.GetComponent<CanvasGroup>();
			
			cg.alpha = 0f;
			cg.blocksRaycasts = false;
			cg.interactable = false;

			OnHidden();
		}

		public abstract void OnHidden();

		private void OnDisable() {
			OnHidden();
		}

		public virtual void Show() {
			var cg = gameObject.GetComponent<CanvasGroup>();
			
			cg.alpha = 1f;
			cg.blocksRaycasts = true;
			cg.interactable = true;
			
			OnShown();
		}

		public abstract void OnShown();

		private void OnEnable() {
			OnShown();
		}
	}
}
