/*
 * Base for menu views that forwards open, close and clear calls to a shared menu manager and scene
 * loads to the scene loader, and exposes the network manager's current game. The manager and
 * loader are optional injections, so these calls need them bound in the container.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Client.Model;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu {
	public abstract class AbstractMenuComponentView : MonoBehaviour, IMenuComponentView {
		public IGame Game {
			get { return _lavanetManager.currentGame; }
		}

		[Inject] private ILavaNetManager _lavanetManager;
		[InjectOptional] private MenuViewManager _menuManager;
		[InjectOptional] private ISceneLoader _sceneLoader;

		public void ClearMenus() {
			_menuManager.Clear();
		}
		
		public void CloseMenu() {
			_menuManager.Close();
		}
		
		public T OpenMenu<T>() where T : IMenuView {
			return _menuManager.Open<T>();
		}

		public IMenuView OpenMenu(Type type) {
			return _menuManager.Open(type);
		}
		
		public void LoadScene(SceneType type) {
			// Single-scene loads always show the loading screen.
			_sceneLoader.Load(type, new SceneLoaderOptions { UseLoadingScreen = true });
		}

		public void LoadScene(List<SceneType> types) {
		}
	}
}
