/*
 * Joins the public local-object caller with both internal caller contracts. It adds where the
 * target object comes from, its name, and whether the null check was requested.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface ILocalObjectMethodCallerInternal<TRtType> : ILocalObjectMethodCaller<TRtType>, IMethodCallerInternal<TRtType>, IStaticMethodCallerInternal<TRtType>
        where TRtType : class
    {
        LocalObjectMethodCallerType LocalObjectMethodCallerType { get; }
        string ObjectName { get; }
        bool ShouldCheckForNullBeforeCall { get;}

    }
}
