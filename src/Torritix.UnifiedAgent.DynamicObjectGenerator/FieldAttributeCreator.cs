#region using statements

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;

#endregion

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>Class for creating and performing the work creating an attribute for a field</summary>
    /// <typeparam name="TType">The attribute type</typeparam>
    public class FieldAttributeCreator<TType> : IFieldAttributeCreatorInternal<TType>
        where TType : Attribute
    {
        /// <summary>Constructor</summary>
        /// <param name="classCreator">The class creator</param>
        /// <param name="fieldCreator">The field creator</param>
        public FieldAttributeCreator(IClassBodyCreatorInternal classCreator, IFieldCreatorInternal fieldCreator)
        {
            AttributeType = typeof(TType);
            ClassBodyCreator = classCreator ?? throw new ArgumentNullException(nameof(classCreator));
            FieldCreator = fieldCreator ?? throw new ArgumentNullException(nameof(fieldCreator));
            ConstructorParameterList = new List<object>();
            PropertyDictionary = new Dictionary<PropertyInfo, object>();
        }

        /// <summary>Gets a list of all the property information for the attribute and their value</summary>
        public Dictionary<PropertyInfo, object> PropertyDictionary { get; }

        /// <summary>Gets a list of all the constructor parameters</summary>
        public List<object> ConstructorParameterList { get; }

        /// <summary>Methods for adding constructor parameters that should be output into the attribute</summary>
        /// <param name="parameter">The parameter</param>
        public IFieldAttributeCreator<TType> AddConstructorParameter(object parameter)
        {
            // Values reach the attribute constructor in the order they were added and also decide
            // which constructor is chosen.
            ConstructorParameterList.Add(parameter);
            return this;
        }

        /// <summary>Method for adding name value pair properties and their values that can be output into the attribute</summary>
        /// <param name="name">The name of the property</param>
        /// <param name="value">The value of the property</param>
        /// <returns>Instance of the field attribute creator</returns>
        public IFieldAttributeCreator<TType> AddProperty(string name, object value)
        {
            InputValidation.ThrowIfInvalidFieldName(name, nameof(name));
            // The lookup ignores case and includes static properties. Two public properties whose
            // names differ only in case make GetProperty throw AmbiguousMatchException.
            var propertyInfo = AttributeType.GetProperty(name,
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (propertyInfo != null)
            {
                // Adding the same property again replaces its value. Names that differ only in
                // case resolve to the same PropertyInfo and so to the same entry.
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
        /// <returns>The field creator parent object</returns>
        public IFieldCreator Produce()
        {
            // Keys and Values of one unchanged Dictionary enumerate in the same order, which keeps
            // each property paired with its value.
            var customAttributeBuilder = new CustomAttributeBuilder(
                GetConstructorInfo(),
                ConstructorParameterList.ToArray(),
                new List<PropertyInfo>(PropertyDictionary.Keys).ToArray(),
                new List<object>(PropertyDictionary.Values).ToArray());

            FieldCreator.FieldCustomAttributes.Add(customAttributeBuilder);
            return FieldCreator;
        }

        /// <summary>Gets the attribute type</summary>
        public Type AttributeType { get; }

        /// <summary>Gets the class body creator</summary>
        public IClassBodyCreatorInternal ClassBodyCreator { get; }

        /// <summary>Gets the field creator</summary>
        public IFieldCreatorInternal FieldCreator { get; }

        private ConstructorInfo GetConstructorInfo()
        {
            // The constructor is chosen by matching the values' runtime types against the public
            // instance constructors. The binder throws if none fits or if the match is ambiguous.
            if (ConstructorParameterList.Any())
            {
                // The binder matches the values themselves, so a null value fits any reference type parameter.
                var arguments = ConstructorParameterList.ToArray();
                return (ConstructorInfo)Type.DefaultBinder.BindToMethod(BindingFlags.Public | BindingFlags.Instance, AttributeType.GetConstructors(), ref arguments, null, null, null, out _);
            }

            // Returns null when the attribute type has no public parameterless constructor.
            return AttributeType.GetConstructor(Type.EmptyTypes);
        }
    }
}
