namespace SongsOfConquest.Client.UI
{
    // What a text input field accepts.
    public enum InputFieldContentType
    {
        Standard,
        IntegerNumber,
        DecimalNumber,
        FileName
    }
}
