namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;
    using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;

    /// <summary>
    /// This class creates a attribute that can be added to class. The attribute will also need to be defined already.
    /// </summary>
    /// <typeparam name="TType">The attribute object type that will get built onto the class.</typeparam>
    public class ConstructorAttributeCreator<TType> : IConstructorAttributeCreatorInternal<TType> where TType : Attribute
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ConstructorAttributeCreator{TType}"/> class.
        /// </summary>
        /// <param name="classCreator">The instance of the <see cref="IClassBodyCreatorInternal"/> that this attribute belongs to.</param>
        /// <param name="constructorCreator">The <see cref="IConstructorCreatorInternal"/> this attribute belongs to.</param>
        public ConstructorAttributeCreator(IClassBodyCreatorInternal classCreator, IConstructorCreatorInternal constructorCreator)
        {
            // Captured once from the generic argument, so every lookup targets the attribute type.
            this.AttributeType = typeof(TType);

            this.ClassBodyCreator = classCreator ?? throw new ArgumentNullException(nameof(classCreator));

            // Both owners are required: the class body for context, and the constructor creator
            // that receives the finished attribute.
            this.ConstructorCreator = constructorCreator ?? throw new ArgumentNullException(nameof(constructorCreator));

            this.ConstructorParameterList = new List<object>();

            this.PropertyDictionary = new Dictionary<PropertyInfo, object>();
        }

        /// <summary>
        /// Gets the properties in the custom attribute.
        /// </summary>
        public Dictionary<PropertyInfo, object> PropertyDictionary { get; }

        /// <summary>
        /// Gets the constructor paramters in the custom attribute.
        /// </summary>
        public List<object> ConstructorParameterList { get; }

        /// <summary>
        /// Adds a parameter to the constructor.
        /// </summary>
        /// <param name="parameter">The parameter that will get put in to the constructor. This is also the value of the parameter.</param>
        /// <returns>The <see cref="IConstructorAttributeCreator{IAttribute}"/>.</returns>
        public IConstructorAttributeCreator<TType> AddConstructorParameter(object parameter)
        {
            // Call order is the argument order of the attribute constructor. Binding and type
            // checks wait until Produce.
            this.ConstructorParameterList.Add(parameter);
            return this;
        }

        /// <summary>
        /// Adds a property and value to the constructor.
        /// </summary>
        /// <param name="name">The name of the property must be valid.</param>
        /// <param name="value">The value of the property.</param>
        /// <returns>The <see cref="IConstructorAttributeCreator{IAttribute}"/>.</returns>
        public IConstructorAttributeCreator<TType> AddProperty(string name, object value)
        {
            // Property names follow the field-name rules. The lookup ignores case and throws
            // AmbiguousMatchException when two names differ only by case.
            InputValidation.ThrowIfInvalidFieldName(name, nameof(name));
            PropertyInfo propertyInfo = this.AttributeType.GetProperty(name, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);
            if (propertyInfo != null)
            {
                // Since the property was found in the attribute's class replace it with the new value provided.
                if (this.PropertyDictionary.ContainsKey(propertyInfo))
                {
                    // Setting the same property again overwrites it, so only the last value is
                    // emitted.
                    this.PropertyDictionary[propertyInfo] = value;
                }
                else
                {
                    this.PropertyDictionary.Add(propertyInfo, value);
                }
            }
            else
            {
                // An unknown property name fails immediately instead of when the attribute is
                // produced.
                throw new PropertyNotFoundException("The property " + name + " was not found");
            }

            return this;
        }

        /// <summary>
        /// Gets the attribute type being created.
        /// </summary>
        public Type AttributeType { get; }

        /// <summary>
        /// Gets the <see cref="IClassBodyCreatorInternal"/> this property belongs to.
        /// </summary>
        public IClassBodyCreatorInternal ClassBodyCreator { get; }

        /// <summary>
        /// Gets the <see cref="IConstructorCreatorInternal"/> this property belongs to.
        /// </summary>
        public IConstructorCreatorInternal ConstructorCreator { get; }

        /// <summary>
        /// Gets the <see cref="IConstructorCreator"/> this property belongs to.
        /// </summary>
        /// <returns>The new instance of <see cref="IConstructorCreator"/> containing this property.</returns>
        public IConstructorCreator Produce()
        {
            // Names and values line up by index because Keys and Values of the same unchanged
            // dictionary enumerate in matching order.
            CustomAttributeBuilder attributeBuilder = new CustomAttributeBuilder(this.GetConstructorInfo(), this.ConstructorParameterList.ToArray(), new List<PropertyInfo>(this.PropertyDictionary.Keys).ToArray(), new List<object>(this.PropertyDictionary.Values).ToArray());
            // The attribute is not applied here. It is only added to the constructor creator's
            // list, and each Produce call adds another copy.
            this.ConstructorCreator.ConstructorCustomAttributes.Add(attributeBuilder);
            return this.ConstructorCreator;
        }

        /// <summary>
        /// Gets the constructor info for the attribute.
        /// </summary>
        /// <returns>The <see cref="ConstructorInfo"/> for the custom attribute being created.</returns>
        private ConstructorInfo GetConstructorInfo()
        {
            // With no arguments, the parameterless constructor is used. A null result makes
            // CustomAttributeBuilder throw in Produce.
            if (this.ConstructorParameterList.Any())
            {
                // The binder matches the values themselves, so a null value fits any reference type parameter.
                object[] arguments = this.ConstructorParameterList.ToArray();
                // It throws MissingMethodException when no public constructor fits the values and
                // AmbiguousMatchException when more than one fits equally.
                return (ConstructorInfo)Type.DefaultBinder.BindToMethod(BindingFlags.Public | BindingFlags.Instance, this.AttributeType.GetConstructors(), ref arguments, null, null, null, out _);
            }
            else
            {
                return this.AttributeType.GetConstructor(Type.EmptyTypes);
            }
        }
    }
}
