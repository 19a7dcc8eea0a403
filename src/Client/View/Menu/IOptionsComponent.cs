/*
 * Options components expose a change callback and either a settable string value or a read-only
 * typed value.
 */
using System;

namespace SongsOfConquest.Client.View.Menu
{
    public interface IOptionsComponent
    {
        Action OnChanged { get; set; }

        string StringValue { get; set; }
    }

    public interface IOptionsComponent<T>
    {
        Action OnChanged { get; set; }

        T Value { get; }
    }
}
