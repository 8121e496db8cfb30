/*
 * Records a defined method's name, return type, MethodBuilder and parameter list together.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IMethodDefinition
    {
        string MethodName { get; }
        Type MethodReturnType { get; }
        MethodBuilder MethodBuilder { get; }
        List<IMethodParameter> MethodParameters { get; }
    }
}
