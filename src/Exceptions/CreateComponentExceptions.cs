/*
 * Exceptions that add a descriptive message to a failure. CreateIncludedComponentPart throws the
 * part variant, keeping the exception from the part constructor or from SetComponent as the inner
 * exception.
 */
namespace torneTec.SystemDesk.ComponentFoundation.Exceptions
{
    using System;

    public class CreateIncludedComponentException : Exception
    {
        public CreateIncludedComponentException(string message, Exception innerException)
            :base(message, innerException)
        { }
    }

    public class CreateIncludedComponentPartException : Exception
    {
        public CreateIncludedComponentPartException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
