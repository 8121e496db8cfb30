/*
 * Holds where an emitted call's return value goes: the container's type, its name, and what kind
 * of container it is.
 */
using System;
using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
	public class MethodCallerReturn : IMethodCallerReturn
	{
		public MethodCallerReturn(Type returnContainerType, string returnContainerName, MethodCallerReturnType methodCallerReturnType)
		{
			if (returnContainerType == null)
				throw new ArgumentNullException(nameof(returnContainerType));

			// A blank or whitespace-only name is rejected with ArgumentNullException, like a null
			// one.
			if (String.IsNullOrWhiteSpace(returnContainerName))
				throw new ArgumentNullException(nameof(returnContainerName));

			this.ReturnContainerType = returnContainerType;
			this.ReturnContainerName = returnContainerName;
			this.MethodCallerReturnType = methodCallerReturnType;
		}

		public MethodCallerReturnType MethodCallerReturnType { get; }

		public Type ReturnContainerType { get; }

		public string ReturnContainerName { get; }
	}
}
