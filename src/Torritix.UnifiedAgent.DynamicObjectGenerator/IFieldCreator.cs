/*
 * Field options that each return the field builder so calls chain. AddFieldAttribute branches to
 * an attribute builder, and Produce returns the class body builder.
 */
using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IFieldCreator : IProduceObject<IClassBodyCreator>
    {
        IFieldCreator PublicField();

        IFieldCreator PrivateField();

        IFieldCreator StaticField();

        IFieldCreator ReadOnlyField();

        IFieldCreator ConstField(object defaultValue);

        IFieldAttributeCreator<TType> AddFieldAttribute<TType>() where TType : Attribute;
    }
}
