namespace SongsOfConquest.Client.Menu.Utils
{
    /// <summary>
    /// The colour role of a menu button: the function roles (Positive, Negative, Cautionary) pick
    /// a button skin, the others a plain colour.
    /// </summary>
    public enum MenuColor
    {
        Accent,
        Blue,
        Red,
        Positive,
        Negative,
        Cautionary,
    }

    /// <summary>
    /// A menu widget factory bound under its own id, so several can live in one container.
    /// </summary>
    public interface IConcreteMenuFactoryCollection : IMenuFactoryCollection
    {
    }
}
