namespace SongsOfConquest.Client.UI
{
    // A tab group whose tabs are added and removed at run time; the first tab added becomes current.
    public class DynamicUITabGroup : UITabGroup
    {
        public void AddTab(UIButton tab)
        {
            _tabs.Add(tab);
            HookTab(tab);
            Select(CurrentTab < 0 ? 0 : CurrentTab);
        }

        /// <summary>
        /// Forgets every tab; the buttons themselves are left to their owner.
        /// </summary>
        public void RemoveAllTabs()
        {
            UnhookTabs();
            _tabs.Clear();
            Select(-1);
        }
    }
}
