/*
 * Produce yields a TType, which builders use to return to another builder.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IProduceObject<TType>
    {
        TType Produce();
    }
}
