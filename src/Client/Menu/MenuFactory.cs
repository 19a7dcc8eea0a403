/*
 * Holds the menu color set and two button factories for building menus. Settings.InstallFactories
 * binds them only for IMenuFactory consumers.
 */
using System;
using SongsOfConquest.Client.Menu.Common;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.Menu
{
	public class MenuFactory : IMenuFactory
	{
		[Serializable]
		public class Settings
		{
			public MenuColorCollection Colors;

			public GameObject MainMenuButtonPrefab;
			public GameObject MainMenuFoldoutButtonPrefab;
			public GameObject MainMenuFoldoutPrefab;

			/// <summary>
			/// This must run on the container before MenuFactory is resolved, or its constructor
			/// arguments cannot be found.
			/// </summary>
			public void InstallFactories(DiContainer Container)
			{
				Container.Bind<IMenuColorCollection>()
					.FromInstance(Colors)
					.AsSingle()
					.WhenInjectedInto<IMenuFactory>();

				// Both factories share one type. The ids "button" and "foldoutButton" are the only
				// thing that tells them apart, and they must match the Inject ids on the
				// constructor.
				Container.BindFactory<IUIButton, PlaceholderFactory<IUIButton>>()
					.WithId("button")
					.FromComponentInNewPrefab(MainMenuButtonPrefab)
					.WhenInjectedInto<IMenuFactory>();

				Container.BindFactory<IUIButton, PlaceholderFactory<IUIButton>>()
					.WithId("foldoutButton")
					.FromComponentInNewPrefab(MainMenuFoldoutButtonPrefab)
					.WhenInjectedInto<IMenuFactory>();
			}
		}

		private IMenuColorCollection _colorCollection;
		private PlaceholderFactory<IUIButton> _mainButtonFactory;
		private PlaceholderFactory<IUIButton> _mainFoldoutButtonFactory;

		private VerticalFoldout _foldoutFactory;

		public MenuFactory(IMenuColorCollection colorCollection,
			[Inject(Id = "button")] PlaceholderFactory<IUIButton> mainButtonFactory,
			[Inject(Id = "foldoutButton")] PlaceholderFactory<IUIButton> mainFoldoutButtonFactory)
		{
			_colorCollection = colorCollection;
			_mainButtonFactory = mainButtonFactory;
			_mainFoldoutButtonFactory = mainFoldoutButtonFactory;
		}

		public IMenuColorCollection Color => _colorCollection;
		public PlaceholderFactory<IUIButton> MainButton => _mainButtonFactory;
		public PlaceholderFactory<IUIButton> MainFoldoutButton => _mainFoldoutButtonFactory;
	}
}
