using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>
    /// This class stores inheritance creator to use with <see cref="ClassCreator"/> class.
    /// </summary>
    public class ClassInheritanceCreator : IClassInheritCreatorInternal
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ClassInheritanceCreator"/> class.
        /// </summary>
        /// <param name="baseClass">The class type being inheirited from.</param>
        /// <param name="classCreator">The instance of the <see cref="IClassCreatorInternal"/> this <see cref="IClassInheritCreator"/> belongs to.</param>
        public ClassInheritanceCreator(Type baseClass, IClassCreatorInternal classCreator)
        {
            // Both values are required; a null for either throws before anything is stored.
            this.InheritType = baseClass ?? throw new ArgumentNullException(nameof(baseClass));
            this.ClassCreator = classCreator ?? throw new ArgumentNullException(nameof(classCreator));
        }

        /// <summary>
        /// Gets the <see cref="IClassCreator"/>.
        /// </summary>
        /// <returns>The <see cref="IClassCreator"/> created.</returns>
        public IClassCreator Produce()
        {
            // Returns the owning creator passed to the constructor rather than a new one, so
            // further calls configure the same class.
            return this.ClassCreator;
        }

        /// <summary>
        /// Gets the <see cref="IClassCreatorInternal"/> this inheritance belongs to.
        /// </summary>
        public IClassCreatorInternal ClassCreator { get; }

        /// <summary>
        /// Gets the type this class will inherit from.
        /// </summary>
        public Type InheritType { get; }
    }
}
