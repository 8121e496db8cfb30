/*
 * Holds one argument for an emitted method call: its type, which kind of source it comes from, and
 * the value or name that identifies it.
 */
using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
	public class MethodCallerParameters : IMethodCallerParameters
	{
		public MethodCallerParameters(Type parameterType, MethodCallerParameterType methodCallerParameterType, object parameter)
		{
			// Only the type is required; the parameter object may be null.
			this.ParameterType = parameterType ?? throw new ArgumentNullException(nameof(parameterType));
			this.MethodCallerParameterType = methodCallerParameterType;
			this.Parameter = parameter;
		}

		public MethodCallerParameterType MethodCallerParameterType { get; }

		public Type ParameterType { get; }

		public object Parameter { get; }
	}
}
