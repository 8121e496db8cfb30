/*
 * Emits IL for the body of a constructor that is being built. It turns named parameters, fields
 * and locals into argument, field and local slot indexes, and picks the short or indexed opcode
 * form for each. The constructor's ILGenerator and the class body creator go to the OpEmitter
 * base. The constructor creator resolves parameter names to argument slots: in an instance
 * constructor slot 0 is "this" and declared parameters start at 1. Store methods either push a
 * value or expect one already on the evaluation stack, box it when the stated type differs from
 * the target's declared type, then emit the store, and each returns this so calls chain.
 * ConstructorCreator.Produce creates this object after it has already emitted ldarg.0, plus a call
 * to the object constructor when the class does not inherit, so everything emitted here follows
 * that prologue.
 */
using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;
using System;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>
    /// The class and interface that creates the physical constructor body.
    /// </summary>
    public class ConstructorBodyCreator :
        OpEmitter<IConstructorBodyCreator>,
        IConstructorBodyCreatorInternal
    {
        /// <summary>
        /// The null checks run inside the base initializer arguments because GetILGenerator and
        /// ClassBodyCreator are read before the constructor body runs. PassThroughNonNull therefore
        /// throws ArgumentNullException before either value is dereferenced.
        /// </summary>
        public ConstructorBodyCreator(
            ConstructorBuilder constructorBuilder,
            IConstructorCreatorInternal constructorCreator)
            : base(
                PassThroughNonNull(constructorBuilder).GetILGenerator(),
                PassThroughNonNull(constructorCreator).ClassBodyCreator)
        {
            // The base already holds the ILGenerator taken from this same builder, so the stored
            // builder and the emitted IL belong to one constructor.
            ConstructorBuilder = constructorBuilder;
            ConstructorCreator = constructorCreator;
        }

        /// <summary>
        /// The class constructor being worked on
        /// </summary>
        public ConstructorBuilder ConstructorBuilder { get; }

        /// <summary>
        /// The constructor creator calling this class and interface
        /// </summary>
        public IConstructorCreatorInternal ConstructorCreator { get; }

        /// <summary>
        /// Can't use this
        /// </summary>
        /// <param name="returnType"></param>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        public override IOpEmitter<IConstructorBodyCreator> ReturnParameter(
            Type returnType,
            string parameterName)
            => throw new InvalidOperationException("A constructor cannot return a value");

        /// <summary>
        /// Stores the parameter in the fieldName.
        /// </summary>
        /// <param name="parameterName">The source parameter</param>
        /// <param name="fieldName">The target field</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public override IConstructorBodyCreator StoreParameterInField(string parameterName, string fieldName)
        {
            // Name shapes are validated before any lookup, so a malformed name fails in the
            // validator rather than as a lookup miss.
            InputValidation.ThrowIfInvalidParameterName(parameterName, nameof(parameterName));
            InputValidation.ThrowIfInvalidFieldName(fieldName, nameof(fieldName));

            // In an instance constructor, TryGetParameterNumber maps "this" to slot 0 and shifts
            // each declared parameter up by one. For example, the second declared parameter
            // (ParameterNumber 1) becomes slot 2. In a static constructor "this" is rejected and
            // the slots are not shifted.
            if (!ConstructorCreator.TryGetParameterNumber(parameterName, out byte parameterNumber))
                throw new ArgumentException(
                    $"The {parameterNumber} was out of bounds for the length of parameters provided");

            // The field must already be defined on the class body creator; an unknown name throws
            // ArgumentException.
            if (!ClassBodyCreator.TryGetFieldBuilder(fieldName, out var fieldBuilder))
                throw new ArgumentException($"The fieldName value of {fieldName} does not match any defined fields");

            // stfld expects the object reference beneath the value, so "this" is pushed before the
            // argument. Static fields use stsfld, which takes no object.
            if (!ConstructorCreator.IsStaticConstructor() && !fieldBuilder.IsStatic)
                ILGenerator.Emit(OpCodes.Ldarg_0);

            // Slots 0 to 3 have dedicated ldarg opcodes. Higher slots use ldarg.s with the byte
            // index, which reaches up to 255; for example, slot 5 emits ldarg.s 5.
            switch (parameterNumber)
            {
                case 0:
                    ILGenerator.Emit(OpCodes.Ldarg_0);
                    break;
                case 1:
                    ILGenerator.Emit(OpCodes.Ldarg_1);
                    break;
                case 2:
                    ILGenerator.Emit(OpCodes.Ldarg_2);
                    break;
                case 3:
                    ILGenerator.Emit(OpCodes.Ldarg_3);
                    break;
                default:
                    ILGenerator.Emit(OpCodes.Ldarg_S, parameterNumber);
                    break;
            }

            // The field's own static flag chooses stsfld or stfld, which pops the value and, for
            // an instance field, the object reference pushed above.
            ILGenerator.Emit(
                fieldBuilder.IsStatic ? OpCodes.Stsfld : OpCodes.Stfld,
                fieldBuilder);

            // Returning this lets the caller chain further emit calls on the same body.
            return this;
        }

        /// <summary>
        /// Stores the parameter in the local.
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="localName"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public override IConstructorBodyCreator StoreParameterInLocal(string parameterName, string localName)
        {
            InputValidation.ThrowIfInvalidParameterName(parameterName, nameof(parameterName));
            InputValidation.ThrowIfInvalidLocalName(localName, nameof(localName));

            // The same slot mapping applies here, so an instance constructor's first declared
            // parameter is loaded from slot 1.
            if (!ConstructorCreator.TryGetParameterNumber(parameterName, out byte parameterNumber))
                throw new ArgumentException($"The {parameterNumber} was not found");

            // The local name is resolved through the base class lookup, which yields the local's
            // index for the stloc choice below.
            if (!TryGetLocalNumber(localName, out var localNumber))
                throw new ArgumentException($"The localName value of {localName} does not match any defined locals");

            // Locals are stored by index alone, so unlike the field case no object reference is
            // pushed before the argument.
            switch (parameterNumber)
            {
                case 0:
                    ILGenerator.Emit(OpCodes.Ldarg_0);
                    break;
                case 1:
                    ILGenerator.Emit(OpCodes.Ldarg_1);
                    break;
                case 2:
                    ILGenerator.Emit(OpCodes.Ldarg_2);
                    break;
                case 3:
                    ILGenerator.Emit(OpCodes.Ldarg_3);
                    break;
                default:
                    ILGenerator.Emit(OpCodes.Ldarg_S, parameterNumber);
                    break;
            }

            // Locals 0 to 3 use the one-byte stloc forms and higher indexes use stloc.s; for
            // example, local 4 emits stloc.s 4.
            switch (localNumber)
            {
                case 0:
                    ILGenerator.Emit(OpCodes.Stloc_0);
                    break;
                case 1:
                    ILGenerator.Emit(OpCodes.Stloc_1);
                    break;
                case 2:
                    ILGenerator.Emit(OpCodes.Stloc_2);
                    break;
                case 3:
                    ILGenerator.Emit(OpCodes.Stloc_3);
                    break;
                default:
                    ILGenerator.Emit(OpCodes.Stloc_S, localNumber);
                    break;
            }

            return this;
        }


        /// <summary>
        /// Stores the parameter in the stack and boxes it for processing.
        /// </summary>
        /// <param name="parameterType">The class type expected to be boxed</param>
        /// <param name="parameterName">The name of the constructor parameter containing the class value</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public override IConstructorBodyCreator StoreParameterOnStackAndBox(
            Type parameterType, string parameterName)
        {
            if (parameterType == null)
                throw new ArgumentNullException(nameof(parameterType));

            InputValidation.ThrowIfInvalidParameterName(parameterName, nameof(parameterName));

            if (!ConstructorCreator.TryGetParameterNumber(parameterName, out byte parameterNumber))
                throw new ArgumentException(
                    $"The {parameterNumber} was out of bounds for the length of parameters provided");


            // This pushes the argument's value, which stays on the evaluation stack for whatever
            // the caller emits next.
            switch (parameterNumber)
            {
                case 0:
                    ILGenerator.Emit(OpCodes.Ldarg_0);
                    break;
                case 1:
                    ILGenerator.Emit(OpCodes.Ldarg_1);
                    break;
                case 2:
                    ILGenerator.Emit(OpCodes.Ldarg_2);
                    break;
                case 3:
                    ILGenerator.Emit(OpCodes.Ldarg_3);
                    break;
                default:
                    ILGenerator.Emit(OpCodes.Ldarg_S, parameterNumber);
                    break;
            }

            // A box is emitted only when the requested type differs from the parameter's declared
            // type, and it uses the declared type. For example, an int parameter requested as
            // object is pushed as int and boxed as int, leaving an object reference. A name that
            // maps to a slot but is not a declared parameter, such as "this", gets no box.
            if (ConstructorCreator.TryGetParameter(parameterName, out var methodParameter)
                && parameterType != methodParameter.ParameterType)
            {
                // boxing
                ILGenerator.Emit(OpCodes.Box, methodParameter.ParameterType);
            }

            return this;
        }

        /// <summary>
        /// Creates a new object
        /// </summary>
        /// <param name="methodDeclarer"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public override INewObjectCreator<IOpEmitter<IConstructorBodyCreator>> CreateNewObject(Type methodDeclarer)
        {
            if (methodDeclarer == null)
                throw new ArgumentNullException(nameof(methodDeclarer));

            // The returned creator writes into this same ILGenerator and is typed over this
            // emitter. Opcodes it emits land in sequence with the ones emitted here.
            return new NewObjectCreator<IOpEmitter<IConstructorBodyCreator>>(
                methodDeclarer, ILGenerator, this, ClassBodyCreator, this);
        }

        /// <summary>
        /// Expecting the value already in stack
        /// </summary>
        /// <param name="valueType">The value type expected to be boxed and stored.</param>
        /// <param name="fieldName">The fieldname to store the boxed vakue</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public override IConstructorBodyCreator StoreValueInField(Type valueType, string fieldName)
        {
            // The value must already be on the stack. For an instance field, the caller must also
            // have pushed the target object reference beneath it, since nothing is pushed here.
            if (valueType == null)
                throw new ArgumentNullException(nameof(valueType));

            InputValidation.ThrowIfInvalidFieldName(fieldName, nameof(fieldName));

            if (!ClassBodyCreator.TryGetFieldBuilder(fieldName, out var fieldBuilder))
                throw new ArgumentException($"The fieldName value of {fieldName} does not match any defined fields");

            // The type comparison decides whether to box. For example, an int value stored into an
            // object field is boxed as int, while an int into an int field is stored as is.
            if (valueType != fieldBuilder.FieldType)
                ILGenerator.Emit(OpCodes.Box, valueType);

            ILGenerator.Emit(
                fieldBuilder.IsStatic ? OpCodes.Stsfld : OpCodes.Stfld,
                fieldBuilder);

            return this;
        }

        /// <summary>
        /// Expecting the value already in stack
        /// </summary>
        /// <param name="valueType">The value type expected to be boxed and stored.</param>
        /// <param name="localName">The localname to store the value</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public override IConstructorBodyCreator StoreValueInLocal(Type valueType, string localName)
        {
            if (valueType == null)
                throw new ArgumentNullException(nameof(valueType));

            InputValidation.ThrowIfInvalidLocalName(localName, nameof(localName));

            // TryGetLocal returns the local's declared type and index, which drive both the boxing
            // decision and the store opcode.
            if (!TryGetLocal(localName, out var local))
                throw new ArgumentException($"The localName value of {localName} does not match any defined locals");

            // A box is emitted only when the stated value type differs from the local's declared
            // type; matching types are stored unboxed.
            if (valueType != local.LocalType)
                ILGenerator.Emit(OpCodes.Box, valueType);

            // The same short-form choice as in StoreParameterInLocal applies, using the index
            // carried by the resolved local.
            switch (local.LocalNumber)
            {
                case 0:
                    ILGenerator.Emit(OpCodes.Stloc_0);
                    break;
                case 1:
                    ILGenerator.Emit(OpCodes.Stloc_1);
                    break;
                case 2:
                    ILGenerator.Emit(OpCodes.Stloc_2);
                    break;
                case 3:
                    ILGenerator.Emit(OpCodes.Stloc_3);
                    break;
                default:
                    ILGenerator.Emit(OpCodes.Stloc_S, local.LocalNumber);
                    break;
            }

            return this;
        }


        /// <summary>
        /// Storing a value in the paramter will always store as an object.
        /// </summary>
        /// <param name="valueType">The value type to go into the stack for boxing</param>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public override IConstructorBodyCreator StoreValueInParameter(Type valueType, string parameterName)
        {
            if (valueType == null)
                throw new ArgumentNullException(nameof(valueType));

            InputValidation.ThrowIfInvalidParameterName(parameterName, nameof(parameterName));

            // The slot number comes from the same mapping, so starg.s below writes the shifted
            // slot in an instance constructor.
            if (!ConstructorCreator.TryGetParameterNumber(parameterName, out byte parameterNumber))
                throw new ArgumentException(
                    $"The {parameterNumber} was out of bounds for the length of parameters provided");

            // Here the box uses valueType, the type of the value on the stack, and only when it
            // differs from the parameter's declared type.
            if (ConstructorCreator.TryGetParameter(parameterName, out var methodParameter)
                && valueType != methodParameter.ParameterType)
                ILGenerator.Emit(OpCodes.Box, valueType);

            // starg.s is emitted for every slot, including 0 to 3, because there are no short
            // forms for storing arguments.
            ILGenerator.Emit(OpCodes.Starg_S, parameterNumber);

            return this;
        }


        /// <summary>
        /// Calls a method on a field in this class.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public override ILocalObjectMethodCaller<IOpEmitter<IConstructorBodyCreator>> CallMethodOnField(
            string fieldName,
            string methodName)
        {
            // Only the name shapes are checked here. The field name goes on unresolved to the
            // caller object, together with the Field kind and the shared ILGenerator.
            InputValidation.ThrowIfInvalidFieldName(fieldName, nameof(fieldName));
            InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));

            return new LocalObjectMethodCaller<IOpEmitter<IConstructorBodyCreator>>(
                fieldName,
                methodName,
                LocalObjectMethodCallerType.Field,
                ILGenerator,
                this,
                ClassBodyCreator,
                this);
        }

        /// <summary>
        /// Calls a method on a constructor paramter
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public override ILocalObjectMethodCaller<IOpEmitter<IConstructorBodyCreator>> CallMethodOnParameter(
            string parameterName,
            string methodName)
        {
            // This is the same hand-off as CallMethodOnField, marked with the Parameter kind, so
            // the caller object treats the name as a constructor parameter.
            InputValidation.ThrowIfInvalidParameterName(parameterName, nameof(parameterName));
            InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));

            return new LocalObjectMethodCaller<IOpEmitter<IConstructorBodyCreator>>(
                parameterName,
                methodName,
                LocalObjectMethodCallerType.Parameter,
                ILGenerator,
                this,
                ClassBodyCreator,
                this);
        }

        /// <summary>
        /// Not currently supported.
        /// </summary>
        /// <param name="localName"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        public override ILocalObjectMethodCaller<IOpEmitter<IConstructorBodyCreator>> CallMethodOnLocal(
            string localName,
            string methodName)
        {
            // Names are validated before the NotSupportedException, so a malformed name reports
            // the validation error instead.
            InputValidation.ThrowIfInvalidLocalName(localName, nameof(localName));
            InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));

            throw new NotSupportedException("This is not supported at the moment");
        }

        /// <summary>
        /// Calls a method
        /// </summary>
        /// <param name="methodDeclarer"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public override IMethodCaller<IOpEmitter<IConstructorBodyCreator>> CallMethod(Type methodDeclarer, string methodName)
        {
            InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));

            // The declarer and method name pass unchanged to a MethodCaller that emits into this
            // constructor's IL stream.
            return new MethodCaller<IOpEmitter<IConstructorBodyCreator>>(
                methodDeclarer,
                methodName,
                ILGenerator,
                this,
                ClassBodyCreator,
                this);
        }

        /// <summary>
        /// Calls a static method
        /// </summary>
        /// <param name="methodDeclarer"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public override IStaticMethodCaller<IOpEmitter<IConstructorBodyCreator>> CallStaticMethod(
            Type methodDeclarer,
            string methodName)
        {
            // The declarer is required here because a static call is resolved against an explicit
            // type.
            if (methodDeclarer == null)
                throw new ArgumentNullException(nameof(methodDeclarer));

            InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));

            return new StaticMethodCaller<IOpEmitter<IConstructorBodyCreator>>(
                methodDeclarer,
                methodName,
                ILGenerator,
                this,
                ClassBodyCreator,
                this);
        }

        /// <summary>
        /// Constructor name
        /// </summary>
        private const string ConstructorName = ".ctor";

        /// <summary>
        /// Calls a constructor
        /// </summary>
        /// <param name="methodDeclarer"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public override IMethodCaller<IOpEmitter<IConstructorBodyCreator>> CallConstructor(Type methodDeclarer)
        {
            if (methodDeclarer == null)
                throw new ArgumentNullException(nameof(methodDeclarer));

            // Constructor calls reuse MethodCaller with ".ctor", the metadata name of instance
            // constructors, as the method name.
            return new MethodCaller<IOpEmitter<IConstructorBodyCreator>>(
                methodDeclarer,
                ConstructorName,
                ILGenerator,
                this,
                ClassBodyCreator,
                this);
        }

        /// <summary>
        /// Calls a method on the class
        /// </summary>
        /// <param name="methodName"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public override IMethodCaller<IOpEmitter<IConstructorBodyCreator>> CallClassMethod(string methodName)
        {
            InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));
            // The declarer is null, and the class body creator is passed so that the method is
            // looked up on the class being built.
            return new MethodCaller<IOpEmitter<IConstructorBodyCreator>>(
                null,
                methodName,
                ILGenerator,
                this,
                ClassBodyCreator,
                this);
        }

        /// <summary>
        /// Both PassThroughNonNull overloads exist so null checks can run inside the base
        /// constructor call, before any member is read.
        /// </summary>
        private static IConstructorCreatorInternal PassThroughNonNull(IConstructorCreatorInternal constructorCreator)
            => constructorCreator ?? throw new ArgumentNullException(nameof(constructorCreator));

        private static ConstructorBuilder PassThroughNonNull(ConstructorBuilder constructorBuilder)
            => constructorBuilder ?? throw new ArgumentNullException(nameof(constructorBuilder));
    }
}
