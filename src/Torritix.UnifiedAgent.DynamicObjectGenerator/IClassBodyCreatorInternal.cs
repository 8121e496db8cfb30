using System.Collections.Generic;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>
    /// Especially used by the internal classes to directly access the internal structure of class body creation
    /// </summary>
    public interface IClassBodyCreatorInternal : IClassBodyCreator
    {
        /// <summary>
        /// Container that defines the class creation
        /// </summary>
        IClassCreatorInternal ClassCreator { get; }

        /// <summary>
        /// TypeBuilder for the class creation; aka the actual class
        /// </summary>
        TypeBuilder TypeBuilder { get; }

        /// <summary>
        /// Fields of the class dictionary
        /// </summary>
        Dictionary<string, FieldBuilder> FieldBuilders { get; }

        /// <summary>
        /// Methods definition of the class
        /// </summary>
        List<IMethodDefinition> MethodCreators { get; }

        /// <summary>
        /// Attempt to get the FieldBuilder defined by the provided field name
        /// </summary>
        bool TryGetFieldBuilder(string fieldName, out FieldBuilder fieldBuilder);

        /// <summary>
        /// Attempt to get the MethodBuilder from the method name
        /// </summary>
        bool TryGetMethodBuilder(string methodName, out MethodBuilder methodBuilder);

        /// <summary>
        /// Helper method for duplicate method checking
        /// </summary>
        bool IsDuplicateMethod(string methodName, List<IMethodParameter> methodParameters);
    }
}
