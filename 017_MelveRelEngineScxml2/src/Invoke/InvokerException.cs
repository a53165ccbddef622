/*
 * Exception carrying a message, optionally wrapping the error that caused it.
 */
using System;

namespace MelveRel.Engine.Scxml2.Invoke;

public class InvokerException : Exception
{
    public InvokerException(string message) : base(message)
    {
    }

    /// <summary>
    /// Keeps the causing error available as InnerException.
    /// </summary>
    public InvokerException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
