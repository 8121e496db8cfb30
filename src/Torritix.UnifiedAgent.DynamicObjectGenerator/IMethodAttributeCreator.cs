/*
 * Combines a self-typed attribute creator for TType with producing an IMethodCreator.
 */
using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IMethodAttributeCreator<TType> : IAttributeCreator<IMethodAttributeCreator<TType>>, IProduceObject<IMethodCreator>
        where TType : Attribute
    {
    }
}
