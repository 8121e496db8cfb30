using System.Collections.Generic;
using System.Reflection;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>
    /// The self-referencing T lets AddConstructorParameter and AddProperty return the concrete
    /// creator, so calls chain without casts. Constructor arguments keep their insertion order.
    /// </summary>
    public interface IAttributeCreator<out T> where T : IAttributeCreator<T>
    {
        /// <summary>
        /// Used to construct the dictionary of properties to set after constructor completes
        /// </summary>
        Dictionary<PropertyInfo, object> PropertyDictionary { get; }

        /// <summary>
        /// Used to construct the list of parameters to pass to the constructor
        /// </summary>
        List<object> ConstructorParameterList { get; }

        /// <summary>
        /// Add a constructor parameter
        /// </summary>
        T AddConstructorParameter(object parameter);

        /// <summary>
        /// Add a property
        /// </summary>
        T AddProperty(string name, object value);
    }
}
