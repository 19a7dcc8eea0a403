using Fennelia.Utilities;
using SongsOfConquest.Client.UI;

namespace SongsOfConquest.Client.Menu.Options
{
    public interface IOptionsMenu : IMenu, IPoolable
    {
        /// <summary>
        /// Completes with the way the menu was left; ReturnResponse sets that value.
        /// </summary>
        Async<OptionsResponse> Open();

        OptionsResponse ReturnResponse { set; }

        /// <summary>
        /// Redraws the entire menu again.
        /// Useful if the language changes, as we should redraw
        /// all of the text again in a new language.
        /// </summary>
        void Refresh();
        void Close();
    }
}
