using System;

namespace Fuml.Elbenix.IO
{
    /// <summary>
    /// Description: IOException occur when I/O disruptions happen.
    /// </summary>
    public class IOException : FumlException
    {
        /// <summary>
        /// Forwards t to the base as the underlying cause.
        /// </summary>
        public IOException(string str, Exception t) : base(str, t)
        {
        }

        /// <summary>
        /// Message only, with no cause.
        /// </summary>
        public IOException(string msg) : base(msg)
        {
        }
    }
}
