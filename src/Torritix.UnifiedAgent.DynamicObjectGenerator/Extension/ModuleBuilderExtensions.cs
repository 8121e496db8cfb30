using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator.Extension
{
    /// <summary>
    /// Provides extension methods for the module builder as those methods were not provided within the actual framework classes :(.
    /// </summary>
    public static class ModuleBuilderExtensions
    {
        /// <summary>
        /// Get the fully qualified name of the actual module
        /// </summary>
        public static string FileName(this ModuleBuilder moduleBuilder)
        {
            // Only an alias for FullyQualifiedName. No path check or normalization is done here.
            return moduleBuilder.FullyQualifiedName;
        }
    }
}
