using System;
using System.Reflection;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>
    /// Methods and properties for creation of the body of a class
    /// </summary>
    public interface IClassBodyCreator : IProduceObject<TypeInfo>
    {
        /// <summary>
        /// Define the constructor of the class
        /// </summary>
        IConstructorCreator CreateConstructor();

        /// <summary>
        /// Define a class attribute
        /// </summary>
        IClassAttributeCreator<TType> AddClassAttribute<TType>() where TType : Attribute;

        /// <summary>
        ///Define a field with in a class
        /// </summary>
        IFieldCreator CreateField(Type fieldType, string fieldName);

        /// <summary>
        /// Define a method with in a class
        /// </summary>
        /// <param name="methodName">The string name of the method</param>
        /// <param name="returnType">The optional return type of the method</param>
        IMethodCreator CreateMethod(string methodName, Type returnType = null);

        /// <summary>
        /// Define an event for the class
        /// </summary>
        IEventCreator CreateEvent(Type eventType, string eventName);
    }
}
