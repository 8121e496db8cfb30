/*
 * Links a field attribute builder to its attribute type and to its owning class and field
 * builders, and is limited to Attribute subclasses.
 */
using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IFieldAttributeCreatorInternal<TType> : IFieldAttributeCreator<TType> where TType : Attribute
    {
        Type AttributeType { get; }
        IClassBodyCreatorInternal ClassBodyCreator { get; }
        IFieldCreatorInternal FieldCreator { get; }
    }
}
