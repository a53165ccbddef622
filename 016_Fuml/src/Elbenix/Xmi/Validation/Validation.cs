/*
 * Describes problems found while reading XMI. ErrorCode and ErrorSeverity wrap strings: any
 * non-blank code is accepted and compared by value, while severities are limited to three shared
 * instances. ValidationError joins the node, name, code and severity. ValidationErrorCollector
 * keeps the errors in the order they were added and raises Validated with a ValidationErrorEvent
 * for each one.
 */
using System.Collections.Generic;

namespace Fuml.Elbenix.Xmi.Validation
{
    /// <summary>Kind of an XMI validation error, e.g. "UNDEFINED_PROPERTY", "INVALID_REFERENCE".</summary>
    public sealed class ErrorCode
    {
        /// <summary>
        /// Private, so fromValue is the only way to make a code; it accepts any non-blank string.
        /// </summary>
        private ErrorCode(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public static ErrorCode fromValue(string value)
        {
            // Null, empty and whitespace-only values are all rejected.
            if (string.IsNullOrWhiteSpace(value))
                throw new System.ArgumentException("empty error code");
            return new ErrorCode(value);
        }

        public override bool Equals(object obj) => obj is ErrorCode c && c.Value == Value;
        /// <summary>
        /// Hashes the same string that Equals compares, so equal codes can serve as dictionary or
        /// set keys.
        /// </summary>
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value;
    }

    /// <summary>Severity of an XMI validation error: INFO, WARNING or FATAL.</summary>
    public sealed class ErrorSeverity
    {
        /// <summary>
        /// These three objects are the only severities that exist. Because Equals is not
        /// overridden, severities are compared by reference, and this works only because fromValue
        /// hands back these same instances.
        /// </summary>
        public static readonly ErrorSeverity INFO = new ErrorSeverity("INFO");
        public static readonly ErrorSeverity WARNING = new ErrorSeverity("WARNING");
        public static readonly ErrorSeverity FATAL = new ErrorSeverity("FATAL");

        private ErrorSeverity(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public static ErrorSeverity fromValue(string value)
        {
            // The match is exact and case-sensitive: "WARNING" returns the shared instance, while
            // "warning" throws.
            foreach (var s in new[] { INFO, WARNING, FATAL })
                if (s.Value == value)
                    return s;
            throw new System.ArgumentException("unknown error severity, " + value);
        }

        public override string ToString() => Value;
    }

    /// <summary>One problem found in an XMI document: the node, the name it concerns, its kind and severity.</summary>
    public class ValidationError
    {
        public ValidationError(object source, string name, ErrorCode code, ErrorSeverity severity)
        {
            Source = source;
            Name = name;
            Code = code;
            Severity = severity;
        }

        public object Source { get; }
        public string Name { get; }
        public ErrorCode Code { get; }
        public ErrorSeverity Severity { get; }

        public override string ToString()
        {
            // For example, "FATAL INVALID_REFERENCE: type".
            return Severity + " " + Code + ": " + Name;
        }
    }

    /// <summary>Collects the errors found while reading XMI and tells its listeners of each.</summary>
    public class ValidationErrorCollector
    {
        private readonly List<ValidationError> errors = new List<ValidationError>();

        public event System.Action<ValidationEvent> Validated;

        public IReadOnlyList<ValidationError> getErrors()
        {
            // Returns the collector's own list, so errors added later also show up through it.
            return errors;
        }

        public int getErrorCount(ErrorSeverity severity)
        {
            // Matches by reference against the shared severity instances.
            return errors.FindAll(e => e.Severity == severity).Count;
        }

        public void addError(ValidationError error)
        {
            errors.Add(error);
            // The event is raised after the error is stored, so a handler already sees it in
            // getErrors; with no subscribers, the error is only stored.
            Validated?.Invoke(new ValidationErrorEvent(error, this));
        }
    }

    /// <summary>An event raised by a <see cref="ValidationErrorCollector"/>.</summary>
    public abstract class ValidationEvent : System.EventArgs
    {
        protected ValidationEvent(ValidationErrorCollector source)
        {
            Source = source;
        }

        public ValidationErrorCollector Source { get; }
    }
}
