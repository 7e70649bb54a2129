/*
 * Create makes a listener only when the ref field is null; Dispose disposes any existing one and
 * resets the field to default.
 */
using System;

public static class Listener
{
    public static void Create<T>(ref T listener) where T : new()
    {
        if (listener == null)
            listener = new T();
    }

    public static void Dispose<T>(ref T listener) where T : IDisposable
    {
        if (listener != null)
            listener.Dispose();
        listener = default(T);
    }
}
