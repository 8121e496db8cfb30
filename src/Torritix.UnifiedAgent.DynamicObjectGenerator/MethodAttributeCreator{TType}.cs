using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>Class for creating and performing the work creating an attribute for a method</summary>
    /// <typeparam name="TType">The attribute type</typeparam>
    public class MethodAttributeCreator<TType>
        : IMethodAttributeCreatorInternal<TType>
        where TType : Attribute
    {
        /// <summary>Constructor</summary>
        /// <param name="classCreator">The class creator</param>
        /// <param name="methodCreator">The method creator</param>
        public MethodAttributeCreator(IClassBodyCreatorInternal classCreator, IMethodCreatorInternal methodCreator)
        {
            // TType is constrained to Attribute, so the builder always describes an attribute
            // type.
            AttributeType = typeof(TType);
            ClassBodyCreator = classCreator ?? throw new ArgumentNullException(nameof(classCreator));
            MethodCreator = methodCreator ?? throw new ArgumentNullException(nameof(methodCreator));
            ConstructorParameterList = new List<object>();
            PropertyDictionary = new Dictionary<PropertyInfo, object>();
        }

        /// <summary>Gets a list of all the property information for the attribute and their value</summary>
        public Dictionary<PropertyInfo, object> PropertyDictionary { get; }

        /// <summary>Gets a list of all the constructor parameters</summary>
        public List<object> ConstructorParameterList { get; }

        /// <summary>Methods for adding constructor parameters that should be output into the attribute</summary>
        /// <param name="parameter">The parameter</param>
        public IMethodAttributeCreator<TType> AddConstructorParameter(object parameter)
        {
            ConstructorParameterList.Add(parameter);
            return this;
        }

        /// <summary>Method for adding name value pair properties and their values that can be output into the attribute</summary>
        /// <param name="name">The name of the property</param>
        /// <param name="value">The value of the property</param>
        /// <returns>Instance of the method attribute creator</returns>
        public IMethodAttributeCreator<TType> AddProperty(string name, object value)
        {
            InputValidation.ThrowIfInvalidFieldName(name, nameof(name));
            // IgnoreCase lets "name" match a property declared as "Name"; static properties are
            // searched too.
            var propertyInfo = AttributeType.GetProperty(name,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (propertyInfo != null)
            {
                // A repeated property name overwrites the earlier value rather than adding a
                // second entry.
                if (PropertyDictionary.ContainsKey(propertyInfo))
                    PropertyDictionary[propertyInfo] = value;
                else
                    PropertyDictionary.Add(propertyInfo, value);
            }
            else
                throw new PropertyNotFoundException("The property " + name + " was not found");

            return this;
        }

        /// <summary>Method for producing the work of creating an attribute</summary>
        /// <returns>The method creator parent object</returns>
        public IMethodCreator Produce()
        {
            // Keys and values are read from the same unchanged dictionary, so property i always
            // pairs with value i.
            var customAttributeBuilder = new CustomAttributeBuilder(
                GetConstructorInfo(),
                ConstructorParameterList.ToArray(),
                new List<PropertyInfo>(PropertyDictionary.Keys).ToArray(),
                new List<object>(PropertyDictionary.Values).ToArray());

            // Returns the parent method creator so the fluent chain continues on the method.
            MethodCreator.MethodCustomAttributes.Add(customAttributeBuilder);
            return MethodCreator;
        }

        /// <summary>Gets the attribute type</summary>
        public Type AttributeType { get; }

        /// <summary>Gets the class body creator</summary>
        public IClassBodyCreatorInternal ClassBodyCreator { get; }

        /// <summary>Gets the method creator</summary>
        public IMethodCreatorInternal MethodCreator { get; }

        private ConstructorInfo GetConstructorInfo()
        {
            // Constructor arguments are matched against the values themselves, in the order they
            // were added.
            if (ConstructorParameterList.Any())
            {
                // The binder matches the values themselves, so a null value fits any reference type parameter.
                var arguments = ConstructorParameterList.ToArray();
                // Working on a copy keeps ConstructorParameterList unchanged whatever the binder
                // does with the array.
                return (ConstructorInfo)Type.DefaultBinder.BindToMethod(BindingFlags.Public | BindingFlags.Instance, AttributeType.GetConstructors(), ref arguments, null, null, null, out _);
            }

            // No arguments were added, so the parameterless constructor is chosen.
            return AttributeType.GetConstructor(Type.EmptyTypes);
        }
    }
}
