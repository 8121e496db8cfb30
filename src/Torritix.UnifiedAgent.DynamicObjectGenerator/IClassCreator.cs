using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>
    /// Methods and properties for creation of a class
    /// </summary>
    public interface IClassCreator : IProduceObject<IClassBodyCreator>
    {
        /// <summary>
        /// Define the class as public
        /// </summary>
        IClassCreator PublicClass();

        /// <summary>
        /// Define the class as sealed
        /// </summary>
        IClassCreator SealedClass();

        /// <summary>
        /// Define the class as BeforeFieldInit
        /// </summary>
        IClassCreator BeforeFieldInit();

        /// <summary>
        /// Define the class inherits from TType
        /// </summary>
        IClassInheritCreator InheritsFrom<TType>() where TType : class;

        /// <summary>
        /// Define the class inherits from the provided type
        /// </summary>
        IClassInheritCreator InheritsFrom(Type baseClass);

        /// <summary>
        /// Define the class implements TType
        /// </summary>
        IClassCreator ImplementsInterface<TType>();

        /// <summary>
        /// Define the class implements the provided type
        /// </summary>
        IClassCreator ImplementsInterface(Type interfaceType);
    }
}
