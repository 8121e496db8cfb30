namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>
    /// Definition of the base class a class inherits from
    /// </summary>
    public interface IClassInheritCreator : IProduceObject<IClassCreator>
    {
    }
}
