using System.Collections.Generic;
using System.Linq;
using SongsOfConquest.Client.Menu.Utils;
using SongsOfConquest.SocialPlatforms;

namespace SongsOfConquest.Client.Menu.Options
{
    /// <summary>
    /// The blocked players page: one row per player blocked locally, with their display name and
    /// an unblock button. Unblocking goes to the relationship manager at once and redraws the
    /// menu, so the row disappears.
    /// </summary>
    public class OptionsMenuBlockedPlayers : IOptionsContent
    {
        private readonly IUserRelationshipManager _relationshipManager;

        public OptionsMenuBlockedPlayers(IUserRelationshipManager relationshipManager)
        {
            _relationshipManager = relationshipManager;
        }

        public string NameKey => "BlockedPlayers";

        public void Draw(OptionsMenu optionsMenu, MenuFactoryController controller)
        {
            using (controller.SetAutoNavigationMode(false))
            {
                controller.AddText("BlockedPlayers/Header");
                controller.AddDivider();

                // A copy sorted by name, so the rows keep a stable order and unblocking cannot
                // change the collection being walked.
                List<KeyValuePair<NativeUserID, string>> blocked = _relationshipManager.GetBlockedLocally()
                    .Select(userID => new KeyValuePair<NativeUserID, string>(userID, _relationshipManager.GetDisplayUserName(userID).ToString()))
                    .OrderBy(entry => entry.Value, System.StringComparer.OrdinalIgnoreCase)
                    .ToList();

                if (blocked.Count == 0)
                {
                    controller.AddText("BlockedPlayers/None");
                    return;
                }

                foreach (var entry in blocked)
                {
                    NativeUserID userID = entry.Key;
                    controller.StartHorizontalLayout();
                    controller.AddSimpleText(entry.Value);
                    controller.AddButton("BlockedPlayers/Unblock", () =>
                    {
                        _relationshipManager.SetBlockedLocally(userID, false);
                        optionsMenu.Refresh();
                    }, MenuColor.Red);
                    controller.EndLayout();
                }
            }
        }

        public void OnContentOpened() { }

        public void OnContentClosed() { }
    }
}
