/*
 * Exposes, beyond the public attribute creator contract, the attribute type and the class and
 * method creators that own it.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IMethodAttributeCreatorInternal : IMethodAttributeCreator
    {
        Type AttributeType { get; }
        IClassBodyCreatorInternal ClassBodyCreator { get; }
        IMethodCreatorInternal MethodCreator { get; }
    }
}
