namespace SongsOfConquest.Client.Menu
{
    /// <summary>
    /// Page of one tutorial: a simple tutorial shows its text, a slide show one text section per
    /// slide.
    /// </summary>
    public class TutorialCodexContent : CodexContentPage
    {
        public void SetEntry(ITutorialEntry entry)
        {
            ClearSections();

            _header.Text = _localizationHandler.GetText(entry.Header);

            if (entry.Layout == TutorialLayout.Simple)
            {
                _description.Text = _localizationHandler.GetText(entry.SimpleDescriptionKey);
                return;
            }

            _description.Text = string.Empty;
            foreach (TutorialPage page in entry.SlideShowPages)
            {
                AddSection(string.Empty, _localizationHandler.GetText(page.DescriptionKey));
            }
        }
    }
}
