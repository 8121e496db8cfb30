/*
 * Exposes a method builder's owning class, name, return type, settable method attributes, ordered
 * parameter list and custom attribute builders, plus lookup by parameter name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IMethodCreatorInternal : IMethodCreator
    {
        IClassBodyCreatorInternal ClassBodyCreator { get; }
        string MethodName { get; }
        MethodAttributes MethodAttributes { get; set; }
        Type ReturnType { get; }
        List<IMethodParameter> MethodParameterList { get; }
        List<CustomAttributeBuilder> MethodCustomAttributes { get; }
        /// <summary>
        /// Parameter numbers are bytes, so only values 0 to 255 can be reported.
        /// </summary>
        bool TryGetParameterNumber(string parameterName, out byte parameterNumber);
        bool TryGetParameter(string parameterName, out IMethodParameter parameter);
        bool IsStaticMethod();
    }
}
