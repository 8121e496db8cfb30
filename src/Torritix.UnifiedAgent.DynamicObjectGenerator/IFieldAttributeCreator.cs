/*
 * Combines a self-typed attribute creator for TType with producing an IFieldCreator.
 */
using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IFieldAttributeCreator<TType> : IAttributeCreator<IFieldAttributeCreator<TType>>, IProduceObject<IFieldCreator> where TType : Attribute
    {
    }
}
