/*
 * Exposes a constructor builder's owning class builder, settable method attributes, ordered
 * parameter list and custom attribute builders, plus lookups by parameter name and a static check.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IConstructorCreatorInternal : IConstructorCreator
    {
        IClassBodyCreatorInternal ClassBodyCreator { get; }
        MethodAttributes MethodAttributes { get; set; }
        List<IMethodParameter> ConstructorParameterList { get; }
        List<CustomAttributeBuilder> ConstructorCustomAttributes { get; }
        /// <summary>
        /// Parameter numbers are bytes, so only values 0 to 255 can be reported.
        /// </summary>
        bool TryGetParameterNumber(string parameterName, out byte parameterNumber);
        bool TryGetParameter(string parameterName, out IMethodParameter parameter);
        bool IsStaticConstructor();
    }
}
