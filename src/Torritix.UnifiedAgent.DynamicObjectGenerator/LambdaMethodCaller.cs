/*
 * Emits IL that calls a method on an object held in a field of the class being generated, and
 * hands that call to a generic wrapper method as a Func delegate. Produce finds the field and the
 * target method, including methods declared on base interfaces. CreateNestedType then builds and
 * bakes a nested closure-like type: its fields capture the outer instance and each argument, and
 * its parameterless method makes the call. SetupLambdaCaller writes IL into the current method
 * that creates that nested type, copies this and the arguments into it, wraps its method in a
 * Func<TReturn> and calls the wrapper closed over the return type. The wrapper's result stays on
 * the evaluation stack, and the fluent ReturnObject goes back to the caller.
 */
using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public class LambdaMethodCaller<TRtType> : MethodCaller<TRtType>, ILocalObjectMethodCallerInternal<TRtType>
        where TRtType : class
    {
        /// <summary>
        /// Generic method definition that receives the instance and the Func; it is closed over the
        /// target's return type at emit time, so it must declare exactly one type parameter.
        /// </summary>
        private readonly MethodInfo _wrapperMethodInfo;

        /// <summary>
        /// Variant for emitting into a constructor body; names are stored without validation, and
        /// Produce later loads the field through the constructor body creator.
        /// </summary>
        public LambdaMethodCaller(string fieldName,
                                  string methodName,
                                  MethodInfo wrapperFunction,
                                  ILGenerator ilGenerator,
                                  TRtType returnObject,
                                  IClassBodyCreatorInternal classBodyCreator,
                                  IConstructorBodyCreatorInternal constructorBodyCreator)
            : base(null, methodName, ilGenerator, returnObject, classBodyCreator, constructorBodyCreator)
        {
            _wrapperMethodInfo = wrapperFunction;
            ObjectName = fieldName;
        }

        /// <summary>
        /// Variant for emitting into a method body; the field name and the method name are both
        /// validated before being stored.
        /// </summary>
        public LambdaMethodCaller(string fieldName,
                                  string methodName,
                                  MethodInfo wrapperFunction,
                                  ILGenerator ilGenerator,
                                  TRtType returnObject,
                                  IClassBodyCreatorInternal classBodyCreator,
                                  IMethodBodyCreatorInternal methodBodyCreator)
            : base(null,
                   methodName,
                   ilGenerator,
                   returnObject,
                   classBodyCreator,
                   methodBodyCreator)
        {
            InputValidation.ThrowIfInvalidLocalName(fieldName, nameof(fieldName));
            InputValidation.ThrowIfInvalidLocalName(methodName, nameof(methodName));
            _wrapperMethodInfo = wrapperFunction;
            ObjectName = fieldName;
        }

        public LocalObjectMethodCallerType LocalObjectMethodCallerType => LocalObjectMethodCallerType.Lambda;
        /// <summary>
        /// Name of the generated class's field whose object the target method is invoked on.
        /// </summary>
        public string ObjectName { get; }
        public bool ShouldCheckForNullBeforeCall { get; private set; }

        /// <summary>
        /// Sets the flag and returns this caller so configuration can be chained.
        /// </summary>
        public ILocalObjectMethodCaller<TRtType> CheckForNullBeforeCall()
        {
            ShouldCheckForNullBeforeCall = true;
            return this;
        }

        public override TRtType Produce()
        {
            MethodInfo methodInfo = null;
            // The target object must already be a field defined on the generated class; an unknown
            // name ends in the InvalidOperationException below.
            if (ClassBodyCreator.TryGetFieldBuilder(ObjectName, out FieldBuilder fieldBuilder))
            {
                // Only when a constructor body creator was supplied is the field loaded there and
                // boxed to its own type.
                if (ConstructorBodyCreator is { })
                {
                    ConstructorBodyCreator.LoadFieldAndBoxToType(fieldBuilder.FieldType, ObjectName);
                }

                // Matches on the exact parameter types from MethodParameters, so overloads are
                // told apart by signature, using the binding flags of the base caller.
                methodInfo = fieldBuilder.FieldType.GetMethod(
                    MethodName,
                    BindingFlags,
                    null,
                    MethodParameters.Select(x => x.ParameterType).ToArray(),
                    null);
                if (methodInfo == null && fieldBuilder.FieldType.IsInterface)
                {
                    // this is a gross implementation but the reflection api does not have a simple way of getting the type that actually defines a method
                    // without having an instance of the class but with the type info
                    // other wise we would have to write the lambda... ($from,$t)=>$t.DoStuff($from)
                    // now it works this way $t=>$t.DoStuff
                    var interfaces = fieldBuilder.FieldType.GetInterfaces();
                    // For an interface field, GetMethod does not search inherited interfaces, so
                    // each base interface is tried and the first one that declares a matching
                    // method wins.
                    foreach (var iface in interfaces)
                    {
                        var interfaceMethodInfo = iface.GetMethod(
                            MethodName,
                            BindingFlags,
                            null,
                            MethodParameters.Select(x => x.ParameterType).ToArray(),
                            null);
                        if (interfaceMethodInfo != null)
                        {
                            methodInfo = interfaceMethodInfo;
                            break;
                        }
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("The field " + ObjectName + " does not exist");
            }

            // Reached when neither the field type nor, for interfaces, any base interface declares
            // the method with these parameter types.
            if (methodInfo == null)
            {
                throw new MissingMethodException(CreateExceptionMessage());
            }

            // At least one class field must have a type assignable to the method's declaring type;
            // a method found on a base interface passes through the derived interface field.
            if (!ClassBodyCreator.FieldBuilders.Any(x => methodInfo.DeclaringType.IsAssignableFrom(x.Value.FieldType)))
            {
                throw new InvalidOperationException($"The field implementing {methodInfo.DeclaringType} does not exist");
            }

            // The nested type is created and baked first because SetupLambdaCaller needs its
            // constructor, method and fields to emit newobj, stfld and ldftn.
            var (dynamicTypeBuilder, dynamicTypeConstructor, dynamicTypeMethod, builders) = CreateNestedType(methodInfo, fieldBuilder);

            SetupLambdaCaller(methodInfo, dynamicTypeBuilder, dynamicTypeConstructor, dynamicTypeMethod, builders);

            // The emitted call leaves its result on the IL stack, and the fluent object is
            // returned so building can continue.
            return ReturnObject;
        }


        /// <summary>
        /// Driver code for calling the anonymous method
        /// </summary>
        /// <param name="methodInfo">the 'real' method we are going to call passing in the anonymous method</param>
        /// <param name="dynamicTypeBuilder">typebuilder for the anonymous method</param>
        /// <param name="dynamicTypeConstructor">the constructor used in the anonymous method caller function below</param>
        /// <param name="dynamicTypeMethod">The method (public) that needs to be called in the anonymous method caller function below</param>
        /// <param name="fieldBuilders">the fields that need to be set before the anonymous method caller function below can be created</param>
        private void SetupLambdaCaller(MethodInfo methodInfo, TypeBuilder dynamicTypeBuilder,
                                       ConstructorBuilder dynamicTypeConstructor,
                                       MethodBuilder dynamicTypeMethod,
                                       IEnumerable<FieldBuilder> fieldBuilders)
        {
            // One local holds the nested instance and the other holds the wrapper's result.
            var local = IlGenerator.DeclareLocal(dynamicTypeBuilder);
            var localReturn = IlGenerator.DeclareLocal(methodInfo.ReturnType);

            var lReturn = IlGenerator.DefineLabel();

            IlGenerator.Emit(OpCodes.Newobj, dynamicTypeConstructor);
            IlGenerator.Emit(OpCodes.Stloc, local);

            // Field i is filled from argument i: field 0 (_OG_) gets argument 0, the current this,
            // and each later field gets the next argument, so the emitting method's parameters
            // must follow the target method's order; for Send(string, int), args 1 and 2 go into
            // the two parameter fields.
            foreach (var (value, index) in fieldBuilders.Select((value, index) => (value, index)))
            {
                IlGenerator.Emit(OpCodes.Ldloc, local);

                switch (index)
                {
                    case 0:
                        IlGenerator.Emit(OpCodes.Ldarg_0);
                        break;

                    case 1:
                        IlGenerator.Emit(OpCodes.Ldarg_1);
                        break;

                    case 2:
                        IlGenerator.Emit(OpCodes.Ldarg_2);
                        break;

                    default:
                        // Arguments from index 3 on use the short form with a one-byte index,
                        // which reaches index 255.
                        IlGenerator.Emit(OpCodes.Ldarg_S, (byte)index);
                        break;
                }

                IlGenerator.Emit(OpCodes.Stfld, value);
            }

            IlGenerator.Emit(OpCodes.Nop);
            // Stack for the wrapper call: this, then a Func<TReturn> built from the nested
            // instance and a pointer to its passthrough method, matching the delegate's (object,
            // native int) constructor.
            IlGenerator.Emit(OpCodes.Ldarg_0);
            IlGenerator.Emit(OpCodes.Ldloc, local);
            IlGenerator.Emit(OpCodes.Ldftn, dynamicTypeMethod);
            IlGenerator.Emit(OpCodes.Newobj, typeof(Func<>).MakeGenericType(methodInfo.ReturnType).GetConstructor(new[] { typeof(object), typeof(nint) }));
            // The wrapper definition is closed over the target's return type before it is called.
            IlGenerator.Emit(OpCodes.Call, _wrapperMethodInfo.MakeGenericMethod(methodInfo.ReturnType));
            IlGenerator.Emit(OpCodes.Stloc, localReturn);
            // The branch goes to the label marked next, where the stored result is loaded back
            // onto the stack for the surrounding method.
            IlGenerator.Emit(OpCodes.Br_S, lReturn);

            IlGenerator.MarkLabel(lReturn);
            IlGenerator.Emit(OpCodes.Ldloc, localReturn);
        }


        /// <summary>
        /// Creates a hidden nested type that will call the method we need
        /// </summary>
        /// <param name="methodInfo">the method we need to call</param>
        /// <param name="fieldBuilder">the field we are going to call the method on</param>
        /// <returns>the typebuilder, constructor, method self calls, and fields we are using in the anonymous method</returns>
        private (TypeBuilder, ConstructorBuilder, MethodBuilder, IEnumerable<FieldBuilder>) CreateNestedType(MethodInfo methodInfo, FieldBuilder fieldBuilder)
        {
            // The name joins the method name with its parameter type names, without namespaces;
            // Send(string, int) gives SendString_Int32_lambda.
            var dynamicTypeBuilder = ClassBodyCreator.TypeBuilder.DefineNestedType(
                methodInfo.Name + string.Join("_", methodInfo.GetParameters().Select(paramInfo => paramInfo.ParameterType.Name)) + "_lambda",
                TypeAttributes.Public | TypeAttributes.NestedPublic | TypeAttributes.Sealed | TypeAttributes.BeforeFieldInit);

            //Create class attribute that tells us that it's a compiler generated class.
            var compilerGeneratedAttributeBuilder = new CustomAttributeBuilder(typeof(CompilerGeneratedAttribute)
   .GetConstructor(Type.EmptyTypes), Array.Empty<object>());
            dynamicTypeBuilder.SetCustomAttribute(compilerGeneratedAttributeBuilder);

            // A public parameterless constructor that only calls object's constructor, so
            // SetupLambdaCaller can create the type with newobj and no arguments.
            var dynamicTypeConstructor = dynamicTypeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, Type.EmptyTypes);
            var dynamicTypeConstructorGenerator = dynamicTypeConstructor.GetILGenerator();

            dynamicTypeConstructorGenerator.Emit(OpCodes.Ldarg_0);
            dynamicTypeConstructorGenerator.Emit(OpCodes.Call, typeof(object).GetConstructor(Type.EmptyTypes));
            dynamicTypeConstructorGenerator.Emit(OpCodes.Ret);

            // Field order matters: index 0 is the outer instance and the rest follow the method's
            // parameter order, which SetupLambdaCaller relies on when filling them.
            var builders = new List<FieldBuilder>();
            // How we know what to set
            builders.Add(dynamicTypeBuilder.DefineField("_OG_", ClassBodyCreator.TypeBuilder, FieldAttributes.Public));

            foreach (var paramInfo in methodInfo.GetParameters())
            {
                // Each argument field is named after its parameter.
                builders.Add(dynamicTypeBuilder.DefineField(paramInfo.Name, paramInfo.ParameterType, FieldAttributes.Public));
            }

            // Takes no parameters and returns the target's return type, the shape a Func<TReturn>
            // needs.
            var dynamicTypeMethodBuilder = dynamicTypeBuilder.DefineMethod(methodInfo.Name + "_PASSTHROUGH", MethodAttributes.Public, methodInfo.ReturnType, Type.EmptyTypes);
            var dynamicTypeMethodGenerator = dynamicTypeMethodBuilder.GetILGenerator();

            // For field 0 the code loads the outer instance and then its target field, which gives
            // the call receiver; each later field pushes one argument.
            foreach (var (value, index) in builders.Select((value, index) => (value, index)))
            {
                dynamicTypeMethodGenerator.Emit(OpCodes.Ldarg_0);
                dynamicTypeMethodGenerator.Emit(OpCodes.Ldfld, value);

                if (index == 0)
                {
                    dynamicTypeMethodGenerator.Emit(OpCodes.Ldfld, fieldBuilder);
                }
            }

            // Callvirt dispatches through the receiver, which also covers interface methods.
            dynamicTypeMethodGenerator.Emit(OpCodes.Callvirt, methodInfo);
            dynamicTypeMethodGenerator.Emit(OpCodes.Ret);
            // The nested type is baked here, before the outer type is finished.
            dynamicTypeBuilder.CreateType();
            return (dynamicTypeBuilder, dynamicTypeConstructor, dynamicTypeMethodBuilder, builders);
        }
    }
}
