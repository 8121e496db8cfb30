/*
 * Describes where an emitted call's result is stored: the kind of target, its type and its name.
 */
using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IMethodCallerReturn
    {
        MethodCallerReturnType MethodCallerReturnType { get; }
        Type ReturnContainerType { get; }
        string ReturnContainerName { get; }

    }
}
