namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>
    /// Links the chosen base type back to the class creator that uses it.
    /// </summary>
    public interface IClassInheritCreatorInternal : IClassInheritCreator
    {
        /// <summary>
        /// The internal class creator being created
        /// </summary>
        IClassCreatorInternal ClassCreator { get; }

        /// <summary>
        /// The base class type being created/inherit from
        /// </summary>
        System.Type InheritType { get; }
    }
}
