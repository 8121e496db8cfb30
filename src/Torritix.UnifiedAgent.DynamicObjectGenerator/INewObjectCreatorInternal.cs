/*
 * Joins INewObjectCreator and IMethodCallerInternal into one interface, adding no members.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface INewObjectCreatorInternal<TRtType> : INewObjectCreator<TRtType>, IMethodCallerInternal<TRtType>
        where TRtType : class
    {
    }
}
