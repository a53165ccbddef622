/*
 * A serializable exception type whose constructors only forward an optional message and inner
 * exception to System.Exception.
 */
using System;

namespace MelveRel.Engine.Scxml2{

    //	*******************SCXMLExpressionException***************************
    [System.SerializableAttribute()]
    public class SCXMLExpressionException : System.Exception {

        public SCXMLExpressionException() { }
        public SCXMLExpressionException(string message) : base(message) { }
        /// <summary>
        /// Wraps an inner exception with an empty message by chaining to the two-argument
        /// constructor below.
        /// </summary>
        public SCXMLExpressionException(Exception exception) : this("", exception) { }
        public SCXMLExpressionException(string message, Exception ex) : base(message, ex) { }
    }
}
