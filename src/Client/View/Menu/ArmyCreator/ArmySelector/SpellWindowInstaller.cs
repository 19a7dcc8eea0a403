/*
 * Binds SpellWindow as an eager singleton, together with a Settings object of scene references and
 * a pool of ICastableButton instances. The pool creates each button from _buttonPrefab under
 * _buttonParent. Both bindings are restricted to SpellWindow, which spawns ButtonsPerPage buttons
 * from the pool in its constructor.
 */
using SongsOfConquest.Client.Menu.Common;
using SongsOfConquest.Client.UI;
using UnityEngine;
using Zenject;

namespace SongsOfConquest.Client.View.Menu.ArmyCreator.ArmySelector
{
	public class SpellWindowInstaller : MonoInstaller<SpellWindowInstaller>
	{
		[SerializeField] private UITransform _buttonParent;
		[SerializeField] private UITextMesh _headerText;
		[SerializeField] private UIToggle _toggle;
		[SerializeField] private UITextMesh _paginationText;
		[SerializeField] private UIButton _previousButton;
		[SerializeField] private UIButton _nextButton;
		[Space]
		[SerializeField] private GameObject _buttonPrefab;

		public override void InstallBindings()
		{
			var settings = new SpellWindow.Settings
			{
				ButtonParent = _buttonParent,
				Toggle = _toggle,
				HeaderText = _headerText,
				PaginationText = _paginationText,
				PreviousButton = _previousButton,
				NextButton = _nextButton
			};
			// New buttons are instantiated from the prefab and parented under the same transform
			// that SpellWindow empties before spawning.
			Container.BindMemoryPoolCustomInterface<ICastableButton, UIPool<ICastableButton>, IUIPool<ICastableButton>>(false)
				.FromComponentInNewPrefab(_buttonPrefab.gameObject)
				.UnderTransform(_buttonParent.transform)
				.WhenInjectedInto<SpellWindow>()
				.NonLazy();
			Container.Bind<SpellWindow.Settings>().FromInstance(settings).AsSingle().WhenInjectedInto<SpellWindow>();
			Container.BindInterfacesAndSelfTo<SpellWindow>().AsSingle().NonLazy();
		}
	}

}
