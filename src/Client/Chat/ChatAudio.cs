/*
 * Chat audio cues are numbered from 1, so the default value 0 names none of them.
 */
namespace SongsOfConquest.Client.Chat
{
    public enum ChatAudio
    {
        Yes = 1,
        No = 2,
        Ahh = 3,

        Haha = 4,
        NiceTown = 5,
        GoAway = 6
    }
}
