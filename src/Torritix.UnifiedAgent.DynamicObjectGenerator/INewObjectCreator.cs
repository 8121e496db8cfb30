/*
 * Extends IMethodCaller without adding members, for reference-type TRtType.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface INewObjectCreator<TRtType> : IMethodCaller<TRtType>
        where TRtType : class
    {
    }
}
