/*
 * Combines a self-typed attribute creator for TType with producing an IConstructorCreator.
 */
using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IConstructorAttributeCreator<TType> : IAttributeCreator<IConstructorAttributeCreator<TType>>, IProduceObject<IConstructorCreator> where TType : Attribute
    {
    }
}
