/*
 * Gives method body emitter code the settable MethodBuilder being filled and the owning method
 * builder.
 */
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IMethodBodyCreatorInternal : IMethodBodyCreator, IOpEmitterInternal<IMethodBodyCreator>
    {
        MethodBuilder MethodBuilder { get; set; }
        IMethodCreatorInternal MethodCreator { get; }
    }
}
