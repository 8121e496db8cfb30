/*
 * Holds one declared parameter of a generated method: name, type, zero-based position, attributes
 * and default value.
 */
using System;
using System.Reflection;
using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
	/// <summary>
	/// This is the method parameter holder.  It holds the name, number and type of the parameter.
	/// </summary>
	public class MethodParameter : IMethodParameter
	{
		public MethodParameter(Type parameterType, string parameterName, byte parameterNumber, ParameterAttributes parameterAttributes = ParameterAttributes.None, object defaultValue = null)
		{
			if (parameterType == null)
			{
				throw new ArgumentNullException(nameof(parameterType));
			}
			
			InputValidation.ThrowIfInvalidParameterName(parameterName, nameof(parameterName));

			this.ParameterName = parameterName;
			// This is the declared position starting at 0; MethodCreator.TryGetParameterNumber
			// adds one for instance methods to get the IL slot.
			this.ParameterNumber = parameterNumber;
			this.ParameterType = parameterType;
			this.ParameterAttributes = parameterAttributes;
			// Used only when the attributes make the parameter optional, in which case
			// MethodCreator.Produce writes it as the parameter's constant.
			this.DefaultValue = defaultValue;
		}

		public string ParameterName { get; }

		public Type ParameterType { get; }
		
		public ParameterAttributes ParameterAttributes { get; }
		
		public object DefaultValue { get; }

		public byte ParameterNumber { get; }
	}
}
