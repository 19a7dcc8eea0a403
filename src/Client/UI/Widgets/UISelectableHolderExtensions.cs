namespace SongsOfConquest.Client.UI
{
    public static class UISelectableHolderExtensions
    {
        // Moves the selection (gamepad and keyboard focus) to the holder's selectable, if it has one.
        public static void FocusOn(this IUISelectableHolder holder)
        {
            var selectable = holder.GetSelectable();
            if (selectable != null)
            {
                selectable.Select();
            }
        }
    }
}
