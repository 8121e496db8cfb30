using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>
    /// Holds the state that the fluent IClassCreator calls collect. ImplementsList is a set, so
    /// adding the same interface twice records it only once.
    /// </summary>
    public interface IClassCreatorInternal : IClassCreator
    {
        /// <summary>
        /// .NET Runtime Module Builder
        /// </summary>
        ModuleBuilder ModuleBuilder { get; }

        /// <summary>
        /// The required class name
        /// </summary>
        string ClassName { get; }

        /// <summary>
        /// TypeAttributes for the class
        /// </summary>
        TypeAttributes TypeAttributes { get; set; }

        /// <summary>
        /// Definition for inherit creation
        /// </summary>
        IClassInheritCreatorInternal InheritsFromClass { get; set; }

        /// <summary>
        /// List of the implements classes
        /// </summary>
        HashSet<System.Type> ImplementsList { get; }

        /// <summary>
        /// Indicator of is inheritance is required.
        /// </summary>
        bool DoesInherit();
    }
}
