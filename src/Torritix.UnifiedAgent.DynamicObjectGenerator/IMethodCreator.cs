/*
 * Declares a method through chained calls that add parameters and attribute flags and return the
 * same builder. AddMethodAttribute branches to an attribute builder, and Produce moves on to the
 * body builder.
 */
using System;
using System.Reflection;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IMethodCreator : IProduceObject<IMethodBodyCreator>
    {        
        /// <summary>
        /// The generic overload takes the parameter type from TType. Attributes default to None and
        /// the default value to null.
        /// </summary>
        IMethodCreator AddParameter<TType>(string name, ParameterAttributes parameterAttributes = ParameterAttributes.None, Object defaultValue = null);

        IMethodCreator AddParameter(Type parameterType, string name, ParameterAttributes parameterAttributes = ParameterAttributes.None, Object defaultValue = null);

        IMethodCreator PublicMethod();

        IMethodCreator PrivateMethod();

        IMethodCreator StaticMethod();

        IMethodCreator HideBySignature();

        IMethodCreator VirtualMethod();

        IMethodCreator FinalMethod();

        IMethodCreator NewSlot();

        IMethodAttributeCreator<TType> AddMethodAttribute<TType>() where TType : Attribute;

    }
}
