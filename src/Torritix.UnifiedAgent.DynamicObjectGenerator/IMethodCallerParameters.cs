/*
 * Describes one argument of an emitted call by its source kind, its type and an untyped payload.
 */
using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IMethodCallerParameters
    {
        MethodCallerParameterType MethodCallerParameterType { get; }
        Type ParameterType { get; }
        Object Parameter { get; }
    }
}
