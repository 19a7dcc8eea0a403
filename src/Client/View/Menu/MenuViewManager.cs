/*
 * Keeps a stack of open menu views resolved from the Zenject container. Initialize gathers every
 * IMenuView, hides them all and opens those marked to show on start. Opening hides the top view,
 * shows the new one and pushes it only if it can queue; closing pops the top view and shows the
 * one beneath.
 */
using System;
using System.Collections.Generic;
using Zenject;

namespace SongsOfConquest.Client.View.Menu {
	public class MenuViewManager : IInitializable {
		private DiContainer _container;
		private List<IMenuView> _menus;
		
		private Stack<IMenuView> _viewStack = new Stack<IMenuView>();

		[Inject]
		public MenuViewManager(DiContainer container) {
			if (container == null) {
				throw new ArgumentNullException(nameof(container));
			}

			_container = container;
		}

		public void Initialize() {
			_menus = _container.ResolveAll<IMenuView>();
		
			Clear();

			foreach (var view in _menus) {
				if (view.ShowOnStart) {
					Open(view.GetType());
				}
				else {
					view.Hide();
				}
			}
		}

		public void Clear() {
			foreach (var view in _menus) {
				view.Hide();
			}
			
			_viewStack.Clear();
		}
		
		public T Open<T>() where T : IMenuView {
			if (_viewStack.Count > 0) {
				_viewStack.Peek()?.Hide();
			}

			T view = _container.Resolve<T>();
			
			view.Show();

			if (view.CanQueue) {
				_viewStack.Push(view);
			}

			return view;
		}

		public IMenuView Open(Type type) {
			if (_viewStack.Count > 0) {
				_viewStack.Peek()?.Hide();
			}

			var view = _container.Resolve(type) as IMenuView;
			
			view.Show();

			if (view.CanQueue) {
				_viewStack.Push(view);
			}

			return view;
		}

		public void Close() {
			// The bottom view is never popped, so at least one menu stays open.
			if (_viewStack.Count <= 1) {
				return;
			}

			if (_viewStack.Peek().IsVisible) {
				_viewStack.Pop()?.Hide();
			}
		
			_viewStack.Peek()?.Show();
		}
	}
}
