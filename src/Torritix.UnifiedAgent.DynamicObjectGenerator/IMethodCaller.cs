/*
 * Extends IStaticMethodCaller without adding members, for reference-type TRtType.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IMethodCaller<TRtType> : IStaticMethodCaller<TRtType> where TRtType : class
    {
    }
}
