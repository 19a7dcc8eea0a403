/*
 * Adds visibility control to IMenuComponentView: Show, Hide and IsVisible, plus CanQueue and
 * ShowOnStart flags.
 */
namespace SongsOfConquest.Client.View.Menu
{
    using UnityEngine;

    public interface IMenuView : IMenuComponentView
    {
        public bool CanQueue { get; }

        public bool IsVisible { get; }

        public void Show();

        public void Hide();

        bool ShowOnStart { get; }
    }
}
