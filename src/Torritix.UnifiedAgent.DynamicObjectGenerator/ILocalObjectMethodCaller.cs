/*
 * Method caller with a chainable option to null-check the target before calling.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface ILocalObjectMethodCaller<TRtType> : IMethodCaller<TRtType>
        where TRtType : class
    {
        ILocalObjectMethodCaller<TRtType> CheckForNullBeforeCall();
    }
}
