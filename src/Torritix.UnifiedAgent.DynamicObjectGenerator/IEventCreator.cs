/*
 * Event options that chain, with Produce returning the class body builder.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IEventCreator : IProduceObject<IClassBodyCreator>
    {
        IEventCreator PublicEvent();

        IEventCreator PrivateEvent();

        IEventCreator StaticEvent();
    }
}
