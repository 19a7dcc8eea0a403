namespace SongsOfConquest.Client.Menu
{
    // Which set of typing sounds a dialogue line plays while it is typed out.
    public enum DialogueTypingSoundType
    {
        Base,
        Default,
        Ghostly,
        Rats
    }
}
