/*
 * Exposes, to internal code, the attribute type and owning class body of a class attribute
 * creator.
 */
using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IClassAttributeCreatorInternal<TType> : IClassAttributeCreator<TType>  where TType : Attribute
    {
        Type AttributeType { get; }
        IClassBodyCreatorInternal ClassBodyCreator { get; }
    }
}
