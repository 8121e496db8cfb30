/*
 * Combines a self-typed attribute creator for TType with producing an IClassBodyCreator.
 */
using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IClassAttributeCreator<TType> : IAttributeCreator<IClassAttributeCreator<TType>>, IProduceObject<IClassBodyCreator> where TType : Attribute
    {
    }
}
