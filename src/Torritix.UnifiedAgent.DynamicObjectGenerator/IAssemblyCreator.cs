using System.Reflection;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IAssemblyCreator
    {
        /// <summary>
        /// Assembly Name information.
        /// </summary>
        AssemblyName AssemblyName { get; }

        /// <summary>
        /// .NET Module builder for the assembly
        /// </summary>
        ModuleBuilder ModuleBuilder { get; }

        /// <summary>
        /// .NET Assembly Builder
        /// </summary>
        AssemblyBuilder AssemblyBuilder { get; }

        IClassCreator CreateClass(string className);

        /// <summary>
        /// An empty assemblyName is the default, and the implementing class decides what name that
        /// produces.
        /// </summary>
        void Save(string assemblyName = "");
    }
}
