using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>
    /// Creates a constructor.
    /// </summary>
    public class ConstructorCreator
        : IConstructorCreatorInternal
    {
        /// <summary>
        /// "this"
        /// </summary>
        private const string thisName = "this";

        /// <summary>
        /// Creates a constructor
        /// </summary>
        /// <param name="classCreator"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public ConstructorCreator(IClassBodyCreatorInternal classCreator)
        {
            ClassBodyCreator = classCreator ?? throw new ArgumentNullException(nameof(classCreator));
            ConstructorParameterList = new List<IMethodParameter>();
            ConstructorCustomAttributes = new List<CustomAttributeBuilder>();
        }

        /// <summary>
        /// The injected class
        /// </summary>
        public IClassBodyCreatorInternal ClassBodyCreator { get; }

        /// <summary>
        /// The method attributes
        /// </summary>
        public MethodAttributes MethodAttributes { get; set; }

        /// <summary>
        /// A list of the parameters to use in the constructor
        /// </summary>
        public List<IMethodParameter> ConstructorParameterList { get; }

        /// <summary>
        /// Returns a value indicating index, counting the "this' as 0
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="parameterNumber"></param>
        /// <returns></returns>
        public bool TryGetParameterNumber(string parameterName, out byte parameterNumber)
        {
            // Starts at 0, so every false return leaves 0. Callers must check the result, because
            // 0 is also the number given for "this".
            parameterNumber = 0;

            if (string.IsNullOrWhiteSpace(parameterName))
                return false;

            // Argument 0 of an instance constructor is the object being built, so "this" maps to
            // 0.
            if (parameterName == thisName && !IsStaticConstructor())
                return true;

            // A static constructor has no "this" argument, so the name is rejected.
            if (parameterName == thisName && IsStaticConstructor())
                return false;

            if (!TryGetParameter(parameterName, out var returnParameter))
                return false;

            parameterNumber = returnParameter.ParameterNumber;

            // Stored numbers are list positions from 0, and instance constructors shift them past
            // "this". Example: the second parameter added has number 1, so it is argument 2 of an
            // instance constructor and argument 1 of a static one.
            if (!MethodAttributes.HasFlag(MethodAttributes.Static))
                parameterNumber += 1;

            return true;
        }

        /// <summary>
        /// Gets a parameter for the name
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool TryGetParameter(string parameterName, out IMethodParameter parameter)
        {
            parameter = null;
            if (string.IsNullOrWhiteSpace(parameterName))
                return false;

            // Find returns the first match, so if two parameters share a name the earlier one is
            // returned. Names compare with exact, case-sensitive equality.
            parameter = ConstructorParameterList.Find(x => x.ParameterName == parameterName);

            return parameter != null;
        }

        /// <summary>
        /// Returns static constructor state
        /// </summary>
        /// <returns></returns>
        public bool IsStaticConstructor() => MethodAttributes.HasFlag(MethodAttributes.Static);

        /// <summary>
        /// Keeps track of custom attributes used in this constructor
        /// </summary>
        public List<CustomAttributeBuilder> ConstructorCustomAttributes { get; }

        /// <summary>
        /// Adds a parameter
        /// </summary>
        /// <typeparam name="TType"></typeparam>
        /// <param name="name"></param>
        /// <param name="parameterAttributes"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public IConstructorCreator AddParameter<TType>(
            string name,
            ParameterAttributes parameterAttributes = ParameterAttributes.None,
            object defaultValue = default)
        {
            InputValidation.ThrowIfInvalidParameterName(name, nameof(name));
            return AddParameter(typeof(TType), name, parameterAttributes, defaultValue);
        }

        /// <summary>
        /// Adds a paraemter to the constructor.
        /// </summary>
        /// <param name="parameterType"></param>
        /// <param name="name"></param>
        /// <param name="parameterAttributes"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public IConstructorCreator AddParameter(
            Type parameterType,
            string name,
            ParameterAttributes parameterAttributes = ParameterAttributes.None,
            object defaultValue = default)
        {
            if (parameterType == null)
            {
                throw new ArgumentNullException(nameof(parameterType));
            }

            InputValidation.ThrowIfInvalidParameterName(name, nameof(name));

            // The number is the count before adding, which is the parameter's zero-based position.
            // TryGetParameterNumber and the order of types in Produce both rely on this.
            ConstructorParameterList.Add(
                new MethodParameter(
                    parameterType,
                    name,
                    (byte)ConstructorParameterList.Count,
                    parameterAttributes,
                    defaultValue));

            return this;
        }

        /// <summary>
        /// Marks the constructor as public
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public IConstructorCreator PublicConstructor()
        {
            // Access levels are values inside MemberAccessMask, not single bits: Private is 1,
            // Family 4 and Public 6. HasFlag therefore tests bit overlap, and a Public constructor
            // also reports the Family bit.
            if (MethodAttributes.HasFlag(MethodAttributes.Private))
                throw new InvalidOperationException($"Constructor is already marked {MethodAttributes.Private}");

            MethodAttributes |= MethodAttributes.Public;

            return this;
        }

        /// <summary>
        /// Marks the constructor as private
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public IConstructorCreator PrivateConstructor()
        {
            if (MethodAttributes.HasFlag(MethodAttributes.Public))
                throw new InvalidOperationException($"Constructor is already marked {MethodAttributes.Public}");

            if (MethodAttributes.HasFlag(MethodAttributes.Family))
                throw new InvalidOperationException($"Constructor is already marked {MethodAttributes.Family}");

            MethodAttributes |= MethodAttributes.Private;

            return this;
        }

        /// <summary>
        /// Marks the constructor as static
        /// </summary>
        /// <returns></returns>
        public IConstructorCreator StaticConstructor()
        {
            // This flag removes the "this" argument and the parameter shift in
            // TryGetParameterNumber. It also means no base constructor call is emitted.
            MethodAttributes |= MethodAttributes.Static;
            return this;
        }

        /// <summary>
        /// We just assume we want this to apply to overloaded constructors with a different parameter list using the same constructor name.
        /// </summary>
        /// <returns></returns>
        public IConstructorCreator HideBySignature()
        {
            // Lets constructors with different parameter lists on the same type coexist by
            // signature.
            MethodAttributes |= MethodAttributes.HideBySig;
            return this;
        }

        /// <summary>
        /// Marks the constructor as protected
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public IConstructorCreator FamilyConstructor()
        {
            if (MethodAttributes.HasFlag(MethodAttributes.Public))
                throw new InvalidOperationException($"Constructor is already marked {MethodAttributes.Public}");

            if (MethodAttributes.HasFlag(MethodAttributes.Private))
                throw new InvalidOperationException($"Constructor is already marked {MethodAttributes.Private}");

            MethodAttributes |= MethodAttributes.Family;
            return this;
        }

        /// <summary>
        /// Adds a constructor attribute
        /// </summary>
        /// <typeparam name="TType"></typeparam>
        /// <returns></returns>
        public IConstructorAttributeCreator<TType> AddConstructorAttribute<TType>() where TType : Attribute
            => new ConstructorAttributeCreator<TType>(ClassBodyCreator, this);

        /// <summary>
        /// Produces the desired constructor body
        /// </summary>
        /// <returns></returns>
        public IConstructorBodyCreator Produce()
        {
            ConstructorBuilder constructorBuilder;
            // Parameter types are fixed here in list order, so every parameter must be added
            // before Produce.
            if (ConstructorParameterList.Any())
            {
                // Assuming we don't overload constructors and just have a single constructer with full parameters
                constructorBuilder = ClassBodyCreator.TypeBuilder
                    .DefineConstructor(
                        MethodAttributes,
                        CallingConventions.Standard,
                        ConstructorParameterList.Select(t => t.ParameterType).ToArray());

                // position 0 is the return value, so the parameters start at 1, static or not
                int offset = 1;

                for (int i = 0; i < ConstructorParameterList.Count; i++)
                {
                    ParameterBuilder parameterBuilder = constructorBuilder.DefineParameter(
                        i + offset,
                        ConstructorParameterList[i].ParameterAttributes,
                        ConstructorParameterList[i].ParameterName);

                    // Only parameters whose attributes include Optional get their default stored
                    // as a constant. Default values given for other parameters are not written.
                    if (parameterBuilder.IsOptional)
                        parameterBuilder.SetConstant(ConstructorParameterList[i].DefaultValue);
                }
            }
            else
            {
                constructorBuilder = ClassBodyCreator.TypeBuilder
                    .DefineConstructor(
                        MethodAttributes,
                        CallingConventions.Standard,
                        Type.EmptyTypes);
            }

            // Attributes must be in ConstructorCustomAttributes before Produce runs; later
            // additions are not applied to this builder.
            foreach (var constructorCustomAttribute in ConstructorCustomAttributes)
                constructorBuilder.SetCustomAttribute(constructorCustomAttribute);

            // The base call is emitted first, so IL written through the returned body creator
            // comes after it.
            CallObjectConstructor(constructorBuilder);

            return new ConstructorBodyCreator(constructorBuilder, this);
        }

        /// <summary>
        /// Emits the call to the System.Object base constructor for instance constructors of classes that don't inherit.
        /// </summary>
        /// <param name="constructorBuilder">The constructor builder being worked on</param>
        private void CallObjectConstructor(ConstructorBuilder constructorBuilder)
        {
            // A static constructor has no "this" and does not chain to a base constructor.
            if (MethodAttributes.HasFlag(MethodAttributes.Static))
                return;

            ILGenerator ilGenerator = constructorBuilder.GetILGenerator();

            // Loads "this" in every instance constructor. When the class inherits, no call
            // consumes it here, and it stays on the stack for the IL that follows.
            ilGenerator.Emit(OpCodes.Ldarg_0);

            if (!ClassBodyCreator.ClassCreator.DoesInherit())
            {
                // The parameterless constructor of object, which a class with no base type chains
                // to.
                ConstructorInfo objectConstructor = typeof(object).GetConstructor(Type.EmptyTypes);
                ilGenerator.Emit(OpCodes.Call, objectConstructor);
            }
        }
    }
}
