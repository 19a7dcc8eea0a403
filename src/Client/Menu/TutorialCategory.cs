/*
 * Names the categories that tutorials are grouped under.
 */
namespace SongsOfConquest.Client.Menu
{
    public enum TutorialCategory
    {
        Adventure,
        Battle,

        Commander,
        Town,

        AI
    }
}
