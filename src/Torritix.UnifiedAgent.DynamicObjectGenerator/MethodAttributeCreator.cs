/*
 * Collects an attribute type's constructor arguments and named property values for a generated
 * method. Produce turns them into a CustomAttributeBuilder added to the owning method creator.
 * Arguments and properties can be added in any order and repeatedly, and Produce returns the
 * method creator so the fluent chain continues.
 */
using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;

using System.Reflection;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public class MethodAttributeCreator : IMethodAttributeCreatorInternal
    {
        public MethodAttributeCreator(Type attributeType, IClassBodyCreatorInternal classCreator, IMethodCreatorInternal methodCreator)
        {
            AttributeType = attributeType;
            ClassBodyCreator = classCreator ?? throw new ArgumentNullException(nameof(classCreator));
            MethodCreator = methodCreator ?? throw new ArgumentNullException(nameof(methodCreator));
            ConstructorParameterList = [];
            PropertyDictionary = [];
        }

        /// <summary>
        /// Keyed by PropertyInfo, so names that differ only in case resolve to the same key and the
        /// later value wins.
        /// </summary>
        public Dictionary<PropertyInfo, object> PropertyDictionary { get; }

        public List<object> ConstructorParameterList { get; }

        public IMethodAttributeCreator AddConstructorParameter(object parameter)
        {
            ConstructorParameterList.Add(parameter);
            return this;
        }

        public IMethodAttributeCreator AddProperty(string name, object value)
        {
            InputValidation.ThrowIfInvalidFieldName(name, nameof(name));

            // The lookup ignores case and accepts public instance or static properties; "name" and
            // "Name" both find a Name property.
            PropertyInfo propInfo = AttributeType.GetProperty(name,
                                                              BindingFlags.IgnoreCase |
                                                              BindingFlags.Instance |
                                                              BindingFlags.Static |
                                                              BindingFlags.Public);
            if (propInfo != null)
            {
                if (PropertyDictionary.ContainsKey(propInfo))
                {
                    PropertyDictionary[propInfo] = value;
                }
                else
                {
                    PropertyDictionary.Add(propInfo, value);
                }
            }
            else
            {
                // An unknown name fails at once rather than when Produce runs.
                throw new PropertyNotFoundException("The property " + name + " was not found");
            }

            return this;
        }

        public IMethodCreator Produce()
        {
            // Keys and Values of an unchanged Dictionary enumerate in matching order, so each
            // property lines up with its value.
            CustomAttributeBuilder customAttributeBuilder = new CustomAttributeBuilder(GetConstructorInfo(),
                                                                                       ConstructorParameterList.ToArray(),
                                                                                       [.. PropertyDictionary.Keys],
                                                                                       [.. PropertyDictionary.Values]);
            // The builder is only queued on the method creator's list; returning that creator ends
            // the attribute chain.
            MethodCreator.MethodCustomAttributes.Add(customAttributeBuilder);
            return MethodCreator;
        }

        public Type AttributeType { get; }

        public IClassBodyCreatorInternal ClassBodyCreator { get; }

        public IMethodCreatorInternal MethodCreator { get; }

        private ConstructorInfo GetConstructorInfo()
        {
            // Constructor selection depends only on the collected argument values; with none, the
            // public parameterless constructor is used.
            if (ConstructorParameterList.Any())
            {
                // The binder matches the values themselves, so a null value fits any reference type parameter.
                object[] arguments = ConstructorParameterList.ToArray();
                // The binder works on a copy of the arguments, so ConstructorParameterList itself
                // is left untouched; its MethodBase result is cast to ConstructorInfo.
                return (ConstructorInfo)Type.DefaultBinder.BindToMethod(BindingFlags.Public | BindingFlags.Instance, AttributeType.GetConstructors(), ref arguments, null, null, null, out _);
            }
            else
            {
                // GetConstructor returns null when the attribute type has no public parameterless
                // constructor.
                return AttributeType.GetConstructor(Type.EmptyTypes);
            }
        }
    }
}
