namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    using System;

    /// <summary>
    /// The exception thrown when an attribute has no property of the name given.
    /// </summary>
    public class PropertyNotFoundException : Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="PropertyNotFoundException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public PropertyNotFoundException(string message)
            : base(message)
        {
        }
    }
}
