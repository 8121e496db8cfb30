using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>
    /// Interface for internal body creation usage
    /// </summary>
    public interface IConstructorBodyCreatorInternal : IConstructorBodyCreator, IOpEmitterInternal<IConstructorBodyCreator>
    {
        /// <summary>
        /// Direct access to the internal constructor details
        /// </summary>
        ConstructorBuilder ConstructorBuilder { get; }

        /// <summary>
        /// Direct access to the containing constructor creator
        /// </summary>
        IConstructorCreatorInternal ConstructorCreator { get; }
    }
}
