/*
 * Guards the names given to the generator. Each check throws ArgumentNullException for null, empty
 * or whitespace input, and ArgumentException when a regular expression rejects it; both name the
 * caller's argument. Parameter, field, local and event names share one pattern, while methods and
 * classes have their own.
 */
using System;
using System.Text.RegularExpressions;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator.Validation
{
    public static class InputValidation
    {
        public static void ThrowIfInvalidMethodName(string value, string parameterName)
        {
            if (string.IsNullOrWhiteSpace(value)) throw new ArgumentNullException(parameterName);
            // The constructor's reserved name would fail the method pattern because of its leading
            // dot, so it is let through explicitly.
            if (value == ".ctor") return; // Special method name for constructor generation
            if (!MethodRegularExpression.IsMatch(value)) throw new ArgumentException("The input is not a valid method value", parameterName);
        }

        public static void ThrowIfInvalidParameterName(string value, string parameterName)
        {
            ThrowIfInvalidVariableName(value, parameterName, VariableType.Parameter);
        }

        public static void ThrowIfInvalidFieldName(string value, string parameterName)
        {
            ThrowIfInvalidVariableName(value, parameterName, VariableType.Field);
        }

        public static void ThrowIfInvalidLocalName(string value, string parameterName)
        {
            ThrowIfInvalidVariableName(value, parameterName, VariableType.Local);
        }

        public static void ThrowIfInvalidEventName(string value, string parameterName)
        {
            ThrowIfInvalidVariableName(value, parameterName, VariableType.Event);
        }

        public static void ThrowIfInvalidClassName(string value, string parameterName)
        {
            if (string.IsNullOrWhiteSpace(value)) throw new ArgumentNullException(parameterName);
            if (!ClassRegularExpression.IsMatch(value)) throw new ArgumentException("The input is not a valid class name value", parameterName);
        }

        private static void ThrowIfInvalidVariableName(string value, string parameterName, VariableType variableType)
        {
            if (string.IsNullOrWhiteSpace(value)) throw new ArgumentNullException(parameterName);
            // The enum value names the kind in the message, e.g. "The input is not a valid Field
            // value".
            if (!VariableRegularExpression.IsMatch(value)) throw new ArgumentException($"The input is not a valid {variableType} value", parameterName);
        }

        private enum VariableType
        {
            Local,
            Field,
            Parameter,
            Event
        }

        /// <summary>
        /// A method name must start with an ASCII letter followed by word characters, so a leading
        /// underscore is rejected, unlike for variables; \z anchors the very end, so a trailing
        /// newline fails.
        /// </summary>
        private static readonly Regex MethodRegularExpression = new Regex(@"^[a-zA-Z][\w]*\z");

        /// <summary>
        /// A variable name may start with an underscore, e.g. _count passes while 1count fails.
        /// </summary>
        private static readonly Regex VariableRegularExpression = new Regex(@"^[a-zA-Z_][\w]*\z");

        /// <summary>
        /// Dots are allowed after the first letter, so namespace-qualified names such as
        /// My.Types.Order pass.
        /// </summary>
        private static readonly Regex ClassRegularExpression = new Regex(@"^[a-zA-Z][\w\.]*\z");
    }
}
