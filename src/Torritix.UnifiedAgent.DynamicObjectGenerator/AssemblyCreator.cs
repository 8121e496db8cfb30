namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Threading;
    using Torritix.UnifiedAgent.DynamicObjectGenerator.Extension;

    /// <summary>
    /// This class is used to create assemblies with custom types.
    /// </summary>
    public class AssemblyCreator : IAssemblyCreator
    {
        /// <summary>
        /// Creates a new instance of the <see cref="AssemblyCreator"/> class.
        /// </summary>
        /// <param name="assemblyName">The name of the assembly.</param>
        /// <param name="assemblyBuilder">The assembly builder used to generate the assembly.</param>
        /// <param name="moduleBuilder">The module builder used to generate the assembly.</param>
        public AssemblyCreator(AssemblyName assemblyName, AssemblyBuilder assemblyBuilder, ModuleBuilder moduleBuilder)
        {
            // All three parts are required. The creator only wraps builders made elsewhere and
            // never creates them itself.
            this.AssemblyName = assemblyName ?? throw new ArgumentNullException(nameof(assemblyName));
            this.AssemblyBuilder = assemblyBuilder ?? throw new ArgumentNullException(nameof(assemblyBuilder));
            this.ModuleBuilder = moduleBuilder ?? throw new ArgumentNullException(nameof(moduleBuilder));
        }

        /// <summary>
        /// Gets the assembly name.
        /// </summary>
        public AssemblyName AssemblyName { get; }

        /// <summary>
        /// Gets the module or mapping file.
        /// </summary>
        public ModuleBuilder ModuleBuilder { get; }

        /// <summary>
        /// Gets the assembly builder.
        /// </summary>
        public AssemblyBuilder AssemblyBuilder { get; }

        /// <summary>
        /// Creates a new <see cref="IClassCreator"/>.
        /// </summary>
        /// <param name="className">The name of the class.</param>
        /// <returns>The <see cref="IClassCreator"/> created.</returns>
        public IClassCreator CreateClass(string className)
        {
            // Empty or whitespace-only names are rejected here, not only null, and they still
            // raise ArgumentNullException.
            if (string.IsNullOrWhiteSpace(className))
            {
                throw new ArgumentNullException(nameof(className));
            }

            return new ClassCreator(this.ModuleBuilder, className);
        }

        /// <summary>
        /// Create a new <see cref="IAssemblyCreator"/> for creating assembly in memory.
        /// </summary>
        /// <param name="name">The name of the assembly must be unique.</param>
        /// <returns>The <see cref="IAssemblyCreator"/> for creating a new assembly with custom types.</returns>
        public static IAssemblyCreator CreateAssemblyCreator(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            AssemblyName assemblyName = new AssemblyName(name);

            // Run access keeps the assembly in memory only. AssemblyBuilder.Save works only for
            // the RunAndSave creators built below.
            AssemblyBuilder assemblyBuilder = AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);

            // The module takes the same name as the assembly, so the uniqueness rule for the name
            // covers both.
            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule(name);

            return new AssemblyCreator(assemblyName, assemblyBuilder, moduleBuilder);
        }

        /// <summary>
        /// Saves the assembly to its file in the save directory.
        /// </summary>
        /// <param name="assemblyName">The file name to save the assembly as; when empty, the module's own file name.</param>
        public void Save(string assemblyName = "")
        {
            // An empty or whitespace name falls back to the module's file name. Path.GetFileName
            // drops any directory part, so Save writes into the directory given when the assembly
            // was defined.
            this.AssemblyBuilder.Save(string.IsNullOrWhiteSpace(assemblyName) ? Path.GetFileName(this.ModuleBuilder.FileName()) : assemblyName);
        }

        /// <summary>
        /// Creates an <see cref="IAssemblyCreator"/> for creating assembly files. Though it will still not save to a file until <see cref="AssemblyCreator.Save"/> is called.
        /// </summary>
        /// <param name="name">The name of the assembly must be unique.</param>
        /// <param name="fileName">The name of the file to save the assembly to including extension. Example assembly.dll.</param>
        /// <param name="saveDirectory">Optional. Where to save the assembly the default is the temp directory, as long as user has access. The default is located: C:\Users\UserName\AppData\Local\Temp. </param>
        /// <returns>The <see cref="IAssemblyCreator"/> to create new assemblies that will get saved as a file.</returns>
        public static IAssemblyCreator CreateAndSaveAssemblyCreator(string name, string fileName, string saveDirectory = "")
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            AssemblyName assemblyName = new AssemblyName(name);
            // An empty directory, or one containing invalid path characters, silently falls back
            // to the temp path instead of throwing.
            if (string.IsNullOrWhiteSpace(saveDirectory) ||
                saveDirectory.IndexOfAny(Path.GetInvalidPathChars()) != -1)
            {
                saveDirectory = Path.GetTempPath();
            }

            // RunAndSave lets the types run in this domain and also be written out later. The
            // directory passed here is where Save writes the file.
            AssemblyBuilder assemblyBuilder = Thread.GetDomain().DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.RunAndSave, saveDirectory);

            // The false flag means no debugging symbols are emitted for this module.
            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule(name, fileName, false);

            return new AssemblyCreator(assemblyName, assemblyBuilder, moduleBuilder);
        }

        /// <summary>
        /// Create an <see cref="IAssemblyCreator"/> that will save the assemblies to file with debugging info. 
        /// </summary>
        /// <param name="name">The name of the assembly must be unique.</param>
        /// <param name="fileName">The name of the file to save the assembly to including extension. Example assembly.dll.</param>
        /// <param name="saveDirectory">Optional. Where to save the assembly the default is the temp directory, as long as user has access. The default is located: C:\Users\UserName\AppData\Local\Temp.</param>
        /// <returns>The <see cref="IAssemblyCreator"/> to create new assemblies that will get saved as a file along with debugging information.</returns>
        public static IAssemblyCreator CreateAndSaveWithSymbolsAssemblyCreator(string name, string fileName, string saveDirectory = "")
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            AssemblyName assemblyName = new AssemblyName(name);
            if (string.IsNullOrWhiteSpace(saveDirectory) ||
                saveDirectory.IndexOfAny(Path.GetInvalidPathChars()) != -1)
            {
                saveDirectory = Path.GetTempPath();
            }

            // Same setup as the non-symbol creator. Only the symbol flag on the module differs.
            AssemblyBuilder assemblyBuilder = Thread.GetDomain().DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.RunAndSave, saveDirectory);

            // The true flag emits symbol information so debugging data can be saved with the
            // assembly.
            ModuleBuilder moduleBuilder = assemblyBuilder.DefineDynamicModule(name, fileName, true);

            return new AssemblyCreator(assemblyName, assemblyBuilder, moduleBuilder);
        }
    }
}
