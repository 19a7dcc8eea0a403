using System;
using System.Collections;
using Bitwave.Platform.ModIO;
using Fennelia.Utilities;
using SongsOfConquest.Client.Adventure.AsyncOperations;
using SongsOfConquest.Client.Menu.Loading;
using SongsOfConquest.Common;
using UnityEngine.SceneManagement;
using Zenject;

namespace SongsOfConquest.Client.Menu.Main
{
	/// <summary>
	/// Tracks at most one additive menu overlay scene at a time; a second load or unload while one
	/// is running is refused rather than queued.
	/// </summary>
	public class MainMenuSceneLoader : IMainMenuSceneLoader
	{
		private ZenjectSceneLoader _zenjectSceneLoader;
		private IAsyncTaskProcessor _asyncTaskProcessor;
		private ISceneLoader _sceneLoader;

		public bool IsCurrentlyLoading { get; private set; }
		
		public MainMenuSceneType CurrentlyLoadedScene { get; private set; }

		private MainMenuSceneType PreviouslyLoadedScene { get; set; }

		public MainMenuSceneLoader(ZenjectSceneLoader zenjectSceneLoader, IAsyncTaskProcessor asyncTaskProcessor, ISceneLoader sceneLoader)
		{
			_zenjectSceneLoader = zenjectSceneLoader;
			_asyncTaskProcessor = asyncTaskProcessor;
			_sceneLoader = sceneLoader;
		}

		public Async<bool> UnloadCurrentScene()
		{
			// A request made during a running load or unload completes at once with false, so
			// callers must check the result.
			if (IsCurrentlyLoading)
			{
				return Async.MakePrecompleted(false);
			}

			// With nothing loaded there is nothing to unload, so this counts as success.
			if (CurrentlyLoadedScene == MainMenuSceneType.None)
			{
				return Async.MakePrecompleted(true);
			}
			
			// Set before the coroutine starts so any call made meanwhile is refused; the
			// completion callback clears it.
			IsCurrentlyLoading = true;
			
			Async<bool> asyncToReturn = new ();
			_asyncTaskProcessor.Process(UnloadAdditiveScene(CurrentlyLoadedScene), () =>
			{
				IsCurrentlyLoading = false;
                asyncToReturn.Complete(true);
            });
			
			return asyncToReturn;

        }

		/// <param name="extraBindings">Leave as null to use default bindings! Else, instantiate and bind your own bindings.</param>
		public Async<bool> LoadScene(MainMenuSceneType sceneType, Action<DiContainer> extraBindings = null)
		{
			if (IsCurrentlyLoading)
			{
				return Async.MakePrecompleted(false);
			}

			// Loading None is treated as a request to unload the current overlay.
			if (sceneType == MainMenuSceneType.None)
			{
				return UnloadCurrentScene();
			}

			// Some scenes will be loaded using SceneLoader for now, while we remove old legacy scenes from the old main menu system.
			if (!MainMenuSceneUtility.IsMainMenuOverlayScene(sceneType))
			{
				// Legacy scenes go through the scene loader and bypass IsCurrentlyLoading and
				// CurrentlyLoadedScene, so the result is true as soon as the load is started.
				LoadLegacyScene(sceneType);
				return Async.MakePrecompleted(true);
			}
			
			IsCurrentlyLoading = true;
			SceneLoader.IsInitialScene = false;
			
			Async<bool> asyncToReturn = new ();
			// Caller bindings replace the defaults entirely; they are not merged.
			extraBindings ??= GetDefaultBindingsForOverlayScene(sceneType);
			
			// Called with the same bindings before the additive load starts.
			MainMenuSceneUtility.SetMainMenuSceneType(sceneType, extraBindings);

			_asyncTaskProcessor.Process(LoadSceneAdditive(sceneType, extraBindings), () =>
			{
				IsCurrentlyLoading = false;
				asyncToReturn.Complete(true);
			});
			
			return asyncToReturn;
		}

		private IEnumerator LoadSceneAdditive(MainMenuSceneType sceneType, Action<DiContainer> extraBindings = null)
		{
			var sceneName = GetSceneName(sceneType);

			var operation = _zenjectSceneLoader.LoadSceneAsync(sceneName, LoadSceneMode.Additive, extraBindings);
	
			// CurrentlyLoadedScene only changes once the scene is fully loaded, so during the load
			// it still names the old scene.
			while (!operation.isDone)
			{
				yield return null;
			}

			SetCurrentlyLoadedScene(sceneType);

			// Return the async reference, so you can decide to set up the scene after it's loaded. 
			// This way scene logic can be initialized AFTER it's fully loaded, so noise can be avoided.
			yield return operation;
		}

		private IEnumerator UnloadAdditiveScene(MainMenuSceneType sceneType)
		{
			var operation = SceneManager.UnloadSceneAsync(GetSceneName(sceneType));

			while (!operation.isDone)
			{
				yield return null;
			}
			
			// After an unload, the unloaded scene becomes PreviouslyLoadedScene.
			SetCurrentlyLoadedScene(MainMenuSceneType.None);

			yield return operation;
		}

		private void SetCurrentlyLoadedScene(MainMenuSceneType currentlyLoadedScene)
		{
			// Keeps one step of history so the mod manager can return to the last overlay even
			// after it was unloaded.
			PreviouslyLoadedScene = CurrentlyLoadedScene;
			CurrentlyLoadedScene = currentlyLoadedScene;
		}

		private Action<DiContainer> GetDefaultBindingsForOverlayScene(MainMenuSceneType sceneToLoad)
		{
			switch (sceneToLoad)
			{
				case MainMenuSceneType.ModManager:
					// Falls back to the previous scene when nothing is loaded now, so that after
					// unloading Campaign the return target is still Campaign.
					var currentScene = CurrentlyLoadedScene != MainMenuSceneType.None ? CurrentlyLoadedScene : PreviouslyLoadedScene;
					return container =>
					{
						container.BindInstance(BrowserStartMode.Browser);
						container.BindInstance(new ReturnScene(currentScene));
					};
				default:
					// A null result passes no extra bindings to the Zenject load.
					return null; // Your scene either doesn't exist yet, in which case bad things will happen! Or, we haven't assigned default bindings/won't do it!
			}
		}

		/// <summary>
		/// Maps the enum to the scene name. It is not unloaded/loaded, it simply finds the name to match the enum.
		/// </summary>
		private string GetSceneName(MainMenuSceneType sceneType)
		{
			switch (sceneType)
			{
				case MainMenuSceneType.ServerBrowser:
					return "OnlineGameListScene";
					
				case MainMenuSceneType.Campaign:
					return "CampaignSelectScene";

				case MainMenuSceneType.PlayerStats:
					return "PlayerStatsScene";
				
				case MainMenuSceneType.Credits:
					return "CreditsScene";
				
				case MainMenuSceneType.AdventureSelect:
					return "CampaignMapSelectScene";

				case MainMenuSceneType.CustomCampaignSelect:
					return "CustomCampaignSelectScene";
				case MainMenuSceneType.Lobby:
				case MainMenuSceneType.AdventureLobby:
					return "AdventureLobbyScene";
				
				case MainMenuSceneType.ModManager:
					return "ModsScene";
				case MainMenuSceneType.None:
				default:
					// Unmapped types fall back to the main menu content scene and do not throw.
					return "MainMenuContentScene";
			}
		}

		/// <summary>
		/// Scenes that have been defined to belong to the old Main Menu. As we refactor, these scenes will go from isMainMenuScene -> isOverlayScene...etc to properly refactor into new system.
		/// </summary>
		private void LoadLegacyScene(MainMenuSceneType sceneType)
		{
			switch (sceneType)
			{
				case MainMenuSceneType.TutorialNewPlayerEntry:
					_sceneLoader.Load(SceneType.LevelEditorContextScene);
					break;
			
				case MainMenuSceneType.OtherTestsAndStuff:

					_sceneLoader.StartAsyncOperation(container =>
					{

						container.BindInterfacesAndSelfTo<AOLocalAdventure>().AsSingle();

						container.Bind<NetworkLocation>().FromInstance(NetworkLocation.MainMenu);
					});
					
				break;
			
				case MainMenuSceneType.OnlineAdventureSelect:
					
					_sceneLoader.StartAsyncOperation(container =>
					{
						container.BindInterfacesAndSelfTo<AOLocalAdventure>().AsSingle();;
						container.Bind<NetworkLocation>().FromInstance(NetworkLocation.OnlineGameList);
					});
					

				break;
				
				case MainMenuSceneType.BattleOnlyQuickPlay:
					
					_sceneLoader.Load(SceneType.BattleOnlyQuickPlayScene, options:SceneLoaderOptions.NoLoadingScreen);

					break;
				
				case MainMenuSceneType.ModManager:
					// Same return-scene rule as the overlay default bindings.
					var currentScene = CurrentlyLoadedScene != MainMenuSceneType.None ? CurrentlyLoadedScene : PreviouslyLoadedScene;

					_sceneLoader.Load(SceneType.Mods, SceneLoaderOptions.NoLoadingScreen, container =>
					{
						container.BindInstance(BrowserStartMode.Browser);
						container.BindInstance(new ReturnScene(currentScene));
					});

					break;
				
				default:
					// Only the types listed above can reach this switch; any other non-overlay
					// type throws here.
					throw new ArgumentOutOfRangeException(nameof(sceneType), sceneType, "Tried to load a scene that is not a legacy scene!");
			}
		}
	}
}
