namespace SongsOfConquest.Client.View.Menu
{
    using UnityEngine;
    using Zenject;
    using Fennelia.Networking;
    using Client.Menu.Loading;

    public interface IMenuComponentView
    {
        /// <summary>
        /// Menus are handled as a stack, so opening and closing must stay paired or the stack
        /// drifts out of step.
        /// </summary>
        IGame Game { get; }

        /// <summary> Closes all menus and clears out the stack </summary>
        void ClearMenus();

        /// <summary> Opens a menu and adds it to the stack </summary>
        T OpenMenu<T>() where T : IMenuView;
        /// <summary> Opens a menu and adds it to the stack </summary>
        IMenuView OpenMenu(System.Type type);

        /// <summary> Closes the current menu and pops it off the top of the stack </summary>
        void CloseMenu();

        /// <summary> Loads a scene </summary>
        void LoadScene(SceneType type);
    }
}
