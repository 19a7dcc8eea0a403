// Stand-in for the game toolkit's SafeInvoke helpers: invoke an Action only when something is subscribed.
using System;

// Global namespace: the client calls SafeInvoke from files that import no toolkit namespace.
public static class SafeInvokeExtensions
{
    public static void SafeInvoke(this Action action)
    {
        action?.Invoke();
    }

    public static void SafeInvoke<T1>(this Action<T1> action, T1 arg1)
    {
        action?.Invoke(arg1);
    }

    public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
    {
        action?.Invoke(arg1, arg2);
    }

    public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
    {
        action?.Invoke(arg1, arg2, arg3);
    }
}
