/*
 * Defines an exception derived from FumlException that carries a message and, optionally, an inner
 * cause.
 */
using System;

namespace Fuml.Elbenix.Environment
{
    public class EnvironmentException:FumlException
    {
        public EnvironmentException(String str, Exception t):base(str, t) { }

        public EnvironmentException(String msg):base(msg){ }
    }
}
