/*
 * Validation event that carries one ValidationError, passes the collector to its base class and
 * returns the error from getError.
 */
using Fuml.Elbenix.Xmi.Validation;

public class ValidationErrorEvent : ValidationEvent
{
    private ValidationError error;
    public ValidationErrorEvent(ValidationError error, ValidationErrorCollector errorCollector):base(errorCollector)
    {
        this.error = error;
    }

    public ValidationError getError()
    {
        return error;
    }
}
