#region using statements

using System;
using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;

#endregion

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>Local value class</summary>
    /// <typeparam name="TType">The local type</typeparam>
    public class LocalValue<TType> : ILocalValue
    {
        /// <summary>Constructor</summary>
        /// <param name="localName">The name of the local</param>
        /// <param name="localNumber">The local number</param>
        public LocalValue(string localName, byte localNumber)
        {
            // Validation runs first, so an invalid name throws before any property is set.
            InputValidation.ThrowIfInvalidLocalName(localName, nameof(localName));
            LocalName = localName;
            // The type always comes from TType rather than from an argument.
            LocalType = typeof(TType);
            // As a byte, the local number can only be 0 through 255.
            LocalNumber = localNumber;
        }

        /// <summary>Gets the local name</summary>
        public string LocalName { get; }

        /// <summary>Gets the local type</summary>
        public Type LocalType { get; }

        /// <summary>Gets the local number</summary>
        public byte LocalNumber { get; }
    }
}
