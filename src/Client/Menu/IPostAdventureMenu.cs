/*
 * Declares the post-adventure screens: victory from a game result, defeat from a loser id and two
 * texts, and hide.
 */
using SongsOfConquest.Common.Adventure;

namespace SongsOfConquest.Client.Menu
{
    public interface IPostAdventureMenu
    {
        void ShowVictory(AdventureGameResult payload);
        void ShowDefeat(int loserId, string loseConditionText, string customText);
        void Hide();
    }
}
