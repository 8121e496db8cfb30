/*
 * Links a method attribute builder to its attribute type and to its owning class and method
 * builders, and is limited to Attribute subclasses.
 */
using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IMethodAttributeCreatorInternal<TType> : IMethodAttributeCreator<TType>
        where TType : Attribute
    {
        Type AttributeType { get; }
        IClassBodyCreatorInternal ClassBodyCreator { get; }
        IMethodCreatorInternal MethodCreator { get; }
    }
}
