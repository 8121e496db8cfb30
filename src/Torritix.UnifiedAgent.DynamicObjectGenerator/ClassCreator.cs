namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;
    using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;

    /// <summary>
    /// This class will create a class with specified inheriting and interfaces.
    /// </summary>
    public class ClassCreator : IClassCreatorInternal
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ClassCreator"/> class.
        /// </summary>
        /// <param name="moduleBuilder">The module this class belongs to.</param>
        /// <param name="className">The name of the class, name can not contain special characters only alpha numberic and underscore.</param>
        public ClassCreator(ModuleBuilder moduleBuilder, string className)
        {
            // The name is checked before the module, so when both arguments are bad the name error
            // is the one thrown.
            InputValidation.ThrowIfInvalidClassName(className, nameof(className));

            this.ModuleBuilder = moduleBuilder ?? throw new ArgumentNullException(nameof(moduleBuilder));

            this.ClassName = className;

            // A set, so adding the same interface twice still lists it only once in the defined
            // type.
            this.ImplementsList = new HashSet<Type>();

            this.InheritsFromClass = null;
        }

        /// <summary>
        /// Create the <see cref="TypeBuilder"/> and generate the new class.
        /// </summary>
        /// <returns>The class body that was created or null if it failed.</returns>
        public IClassBodyCreator Produce()
        {
            // Each call defines a new type, so calling this twice with the same name in one module
            // makes DefineType throw. Interfaces and attributes are read only at this moment;
            // later changes do not reach this builder. With no base class the parent passed is
            // null, which DefineType treats as System.Object for a class.
            TypeBuilder typeBuilder = this.ModuleBuilder.DefineType(this.ClassName, this.TypeAttributes, this.InheritsFromClass?.InheritType, this.ImplementsList.ToArray());

            return new ClassBodyCreator(typeBuilder, this);
        }

        /// <summary>
        /// Gets the module the new class belongs to.
        /// </summary>
        public ModuleBuilder ModuleBuilder { get; }

        /// <summary>
        /// Gets the name of the class being created.
        /// </summary>
        public string ClassName { get; }

        /// <summary>
        /// Gets the class attributes.
        /// </summary>
        public TypeAttributes TypeAttributes { get; set; }

        /// <summary>
        /// Gets the <see cref="IClassInheritCreatorInternal"/>. This will return null if it does not inherit from anything.
        /// </summary>
        public IClassInheritCreatorInternal InheritsFromClass { get; set; }

        /// <summary>
        /// Gets a list of interface types for this class implement.
        /// </summary>
        public HashSet<Type> ImplementsList { get; }

        /// <summary>
        /// Gets a value indicating whether the class being created inherits from anything.
        /// </summary>
        /// <returns>A value indicating whether this class inherits from anything.</returns>
        public bool DoesInherit()
        {
            return this.InheritsFromClass != null;
        }

        /// <summary>
        /// Creates this as a public class.
        /// </summary>
        /// <returns>The <see cref="IClassCreator"/>.</returns>
        public IClassCreator PublicClass()
        {
            // Flags are only ever OR'd in, so repeated calls have no further effect and none of
            // these methods can clear a flag set earlier.
            this.TypeAttributes |= TypeAttributes.Public;
            return this;
        }

        /// <summary>
        /// Creates this as a sealed class.
        /// </summary>
        /// <returns>The <see cref="IClassCreator"/>.</returns>
        public IClassCreator SealedClass()
        {
            this.TypeAttributes |= TypeAttributes.Sealed;
            return this;
        }

        /// <summary>
        /// Creates this as a before field init class.
        /// </summary>
        /// <returns>The <see cref="IClassCreator"/>.</returns>
        public IClassCreator BeforeFieldInit()
        {
             this.TypeAttributes |= TypeAttributes.BeforeFieldInit;
            return this;
        }

        /// <summary>
        /// Specify the recursive <see cref="IClassCreator"/> this <see cref="IClassCreator"/> inherits from.
        /// </summary>
        /// <typeparam name="TType">The type of class to inherit from.</typeparam>
        /// <returns>The <see cref="IClassInheritCreator"/>.</returns>
        public IClassInheritCreator InheritsFrom<TType>() where TType : class
        {
            // A class can have only one base, so a second call throws instead of replacing the
            // first choice.
            if (this.InheritsFromClass != null)
            {
                throw new InvalidOperationException(string.Format("Class already inherits from {0} cannot inherit from {1} also", this.InheritsFromClass, typeof(TType)));
            }

            return this.InheritsFrom(typeof(TType));
        }

        /// <summary>
        /// Specify the recursive <see cref="IClassCreator"/> this <see cref="IClassCreator"/> inherits from.
        /// </summary>
        /// <param name="baseClass">The class to inherit from.</param>
        /// <returns>The <see cref="IClassInheritCreator"/>.</returns>
        public IClassInheritCreator InheritsFrom(Type baseClass)
        {
            if (baseClass == null)
            {
                throw new ArgumentNullException(nameof(baseClass));
            }

            // This check also covers callers that pass a Type directly and do not go through the
            // generic overload.
            if (this.InheritsFromClass != null)
            {
                throw new InvalidOperationException(string.Format("Class already inherits from {0} cannot inherit from {1} also", this.InheritsFromClass, baseClass));
            }

            // The new creator keeps a reference back to this instance, so its Produce returns here
            // and chaining continues on the same class.
            this.InheritsFromClass = new ClassInheritanceCreator(baseClass, this);
            return this.InheritsFromClass;
        }

        /// <summary>
        /// Adds an implemented interface.
        /// </summary>
        /// <typeparam name="TType">The type of the interface.</typeparam>
        /// <returns>The <see cref="IClassCreator"/>.</returns>
        public IClassCreator ImplementsInterface<TType>()
        {
            return this.ImplementsInterface(typeof(TType));
        }

        /// <summary>
        /// Adds an implemented interface.
        /// </summary>
        /// <param name="interfaceType">The interface type.</param>
        /// <returns>The <see cref="IClassCreator"/>.</returns>
        public IClassCreator ImplementsInterface(Type interfaceType)
        {
            if (interfaceType == null)
            {
                throw new ArgumentNullException(nameof(interfaceType));
            }

            // The type is not checked to be an interface here. A problem only shows up when
            // Produce passes the list to DefineType.
            this.ImplementsList.Add(interfaceType);
            return this;
        }
    }
}
