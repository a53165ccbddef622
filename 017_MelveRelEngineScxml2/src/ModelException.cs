namespace MelveRel.Engine.Scxml2
{
    /// <summary>
    /// The state machine document or its configuration is not usable.
    /// </summary>
    [Serializable]
    public class ModelException : Exception
    {
        public ModelException()
        {
        }

        public ModelException(string message) : base(message)
        {
        }

        public ModelException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ModelException(Exception innerException) : base(innerException?.Message, innerException)
        {
        }
    }

    /// <summary>
    /// An action could not be executed. IsEventRaised tells whether the action already raised
    /// its own error event, so that the caller does not raise error.execution again.
    /// </summary>
    [Serializable]
    public class ScActionExecutionError : Exception
    {
        public ScActionExecutionError(bool isFatal, string message) : base(message)
        {
            IsEventRaised = isFatal;
        }

        public bool IsEventRaised { get; }
    }
}
