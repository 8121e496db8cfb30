/*
 * Records a defined method's name, return type, builder and parameters.
 */
using System;
using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
	public class MethodDefinition : IMethodDefinition
	{
		public MethodDefinition(string methodName, Type methodReturnType, MethodBuilder methodBuilder, List<IMethodParameter> methodParameters)
		{
			InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));
			
			if (methodBuilder == null)
			{
				throw new ArgumentNullException(nameof(methodBuilder));
			}

			if (methodParameters == null)
			{
				throw new ArgumentNullException(nameof(methodParameters));
			}
			
			// The parameter list is copied, so later changes to the creator's list do not alter
			// this definition.
			this.MethodParameters = new List<IMethodParameter>(methodParameters);
			this.MethodName = methodName;
			// May be null, which stands for a void method.
			this.MethodReturnType = methodReturnType;
			this.MethodBuilder = methodBuilder;
		}

		public string MethodName { get; }
		public Type MethodReturnType { get; }
		public MethodBuilder MethodBuilder { get; }
		public List<IMethodParameter> MethodParameters { get; }
	}
}
