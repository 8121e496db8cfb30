namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>
    /// Definition of the constructor body creation process
    /// </summary>
    public interface IConstructorBodyCreator : IOpEmitter<IConstructorBodyCreator>
    {
    }
}
