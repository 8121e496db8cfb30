using System;
using System.Reflection;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>
    /// Definition of the constructor creation process
    /// </summary>
    public interface IConstructorCreator : IProduceObject<IConstructorBodyCreator>
    {
        /// <summary>
        /// Add the required method parameter type TType
        /// </summary>
        /// <typeparam name="TType">type of the method parameter</typeparam>
        /// <param name="name">Name of the parameter</param>
        /// <param name="parameterAttributes">Default is none, otherwise [In], [Out], Optional</param>
        /// <param name="defaultValue">The default value to be set if a missing parameter is provided for this parameterType</param>
        IConstructorCreator AddParameter<TType>(string name, ParameterAttributes parameterAttributes = ParameterAttributes.None, object defaultValue = null);

        /// <summary>
        /// Add the required method parameter type defined within the parameterType variable
        /// </summary>
        /// <param name="parameterType">type of the method parameter</param>
        /// <param name="name">Name of the parameter</param>
        /// <param name="parameterAttributes">Default is none, otherwise [In], [Out], Optional</param>
        /// <param name="defaultValue">The default value to be set if a missing parameter is provided for this parameterType</param>
        IConstructorCreator AddParameter(Type parameterType, string name, ParameterAttributes parameterAttributes = ParameterAttributes.None, object defaultValue = null);

        /// <summary>
        /// Method is of public access
        /// </summary>
        IConstructorCreator PublicConstructor();

        /// <summary>
        /// Method is of private access
        /// </summary>
        IConstructorCreator PrivateConstructor();

        /// <summary>
        /// Constructor is static
        /// </summary>
        IConstructorCreator StaticConstructor();

        /// <summary>
        /// Hide the constructor by its method signature
        /// </summary>
        IConstructorCreator HideBySignature();

        /// <summary>
        /// Constructor with have family access; protected, etc.
        /// </summary>
        IConstructorCreator FamilyConstructor();

        /// <summary>
        /// Constructor attribute definition
        /// </summary>
        IConstructorAttributeCreator<TType> AddConstructorAttribute<TType>() where TType : Attribute;
    }
}
