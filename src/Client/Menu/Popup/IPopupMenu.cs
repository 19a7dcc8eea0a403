using System;
using Zenject;

namespace SongsOfConquest.Client.Menu.Popup
{
    /// <summary>
    /// The shared message, question and input pop-up as the menu stack sees it. It is built with
    /// the scene, so it takes part in the container's initialize and dispose calls.
    /// </summary>
    public interface IPopupMenu : IMenu, IPopup, IInitializable, IDisposable
    {
    }
}
