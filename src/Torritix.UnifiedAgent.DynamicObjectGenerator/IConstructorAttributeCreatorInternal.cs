/*
 * Exposes to internal code a constructor attribute creator's attribute type, its class body and
 * the constructor it decorates.
 */
using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IConstructorAttributeCreatorInternal<TType> : IConstructorAttributeCreator<TType> where TType : Attribute
    {
        Type AttributeType { get; }
        IClassBodyCreatorInternal ClassBodyCreator { get; }
        IConstructorCreatorInternal ConstructorCreator { get; }
    }
}
