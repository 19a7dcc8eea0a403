/*
 * Shows and hides all BaseMenu children as a group, returning Async handles that complete when
 * every menu's transition finishes. A running show makes HideAll wait for it and vice versa, and
 * repeating a call while the same operation runs returns the running handle. On enable all menus
 * are snapped hidden and then those flagged ShowOnEnable are shown; on disable all are snapped
 * hidden.
 */
using System.Collections.Generic;
using Fennelia.Utilities;
using UnityEngine;

namespace SongsOfConquest.Client.View {
	public class MenuCollection : MonoBehaviour {
		private List<BaseMenu> _menus = new List<BaseMenu>();
		private Async _showAsync;
		private Async _hideAsync;

		private void Awake() {
			_menus.AddRange(transform.GetComponentsInChildren<BaseMenu>());
		}

		private void OnEnable() {
			HideAll(true);
			ShowAll(true, false);
		}

		private void OnDisable() {
			HideAll(true);
		}

		public Async ShowAll(bool onlyShowOnEnableMenus = true, bool snap = false) {
			if (_hideAsync != null && !_hideAsync.IsCompleted) {
				// A hide is still running, so a fresh handle is returned and ShowAll is run again
				// once that hide completes, passing through the same checks.
				Async tempAsync = new Async();

				_hideAsync.Wait(() => { tempAsync.Complete(); });

				Async asyncReturn = new Async();

				tempAsync.Then(() => ShowAll(onlyShowOnEnableMenus, snap).Wait(() => { asyncReturn.Complete(); }));

				return asyncReturn;
			}

			if (_showAsync != null && !_showAsync.IsCompleted) {
				return _showAsync;
			}

			List<Async> asyncs = new List<Async>();

			for (int i = 0; i < _menus.Count; i++) {
				BaseMenu menu = _menus[i];

				// With the flag set only ShowOnEnable menus are shown; with it cleared every menu
				// is.
				if (onlyShowOnEnableMenus && menu.ShowOnEnable || !onlyShowOnEnableMenus) {
					asyncs.Add(menu.Show(snap));
				}
			}

			Async returnAsync = new Async();

			_showAsync = returnAsync;

			Async.WaitMultiple(asyncs, () => {
				_showAsync = null;
				returnAsync.Complete();
			});

			return returnAsync;
		}

		public Async HideAll(bool snap = false) {
			if (_showAsync != null && !_showAsync.IsCompleted) {
				Async tempAsync = new Async();

				_showAsync.Wait(() => { tempAsync.Complete(); });

				Async asyncReturn = new Async();

				tempAsync.Then(() => HideAll(snap).Wait(() => { asyncReturn.Complete(); }));

				return asyncReturn;
			}

			if (_hideAsync != null && !_hideAsync.IsCompleted) {
				return _hideAsync;
			}

			List<Async> asyncs = new List<Async>();

			for (int i = 0; i < _menus.Count; i++) {
				BaseMenu menu = _menus[i];

				if (menu.IsVisible) {
					asyncs.Add(menu.Hide(snap));
				}
			}

			Async returnAsync = new Async();

			_hideAsync = returnAsync;

			Async.WaitMultiple(asyncs, () => {
				_hideAsync = null;
				returnAsync.Complete();
			});

			return returnAsync;
		}
	}
}
