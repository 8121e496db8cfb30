/*
 * Joins IMethodCaller and IStaticMethodCallerInternal into one interface, adding no members.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IMethodCallerInternal<TRtType> : IMethodCaller<TRtType>, IStaticMethodCallerInternal<TRtType> where TRtType : class
    {
    }
}
