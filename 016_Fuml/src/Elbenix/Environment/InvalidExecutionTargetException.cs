/*
 * A subtype of EnvironmentException, so any handler that catches EnvironmentException also catches
 * it; both constructors forward unchanged to the base.
 */
using System;

namespace Fuml.Elbenix.Environment
{
    public class InvalidExecutionTargetException:EnvironmentException
    {
        public InvalidExecutionTargetException(String str, Exception t):base(str, t) { }

        public InvalidExecutionTargetException(String msg) : base(msg) { }
    }
}
