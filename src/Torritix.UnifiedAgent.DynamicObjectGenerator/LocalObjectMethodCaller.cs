/*
 * Emits IL that calls a named method on an object held in a field of the class being built, or in
 * a local or parameter of the constructor or method body being built. The caller is configured
 * first (target kind, name, any null check through CheckForNullBeforeCall), and Produce then
 * writes the whole sequence into the shared ILGenerator. Produce pushes the target object,
 * resolves the MethodInfo from the object's declared type, optionally emits an early return when
 * the object is null, pushes the arguments and emits a callvirt. Either ConstructorBodyCreator or
 * MethodBodyCreator supplies the field, local and parameter lookups, and the constructor body
 * creator is checked first when both are set.
 */
#region using statements

using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;

#endregion

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>Local object method caller</summary>
    /// <typeparam name="TRtType">The return type</typeparam>
    public class LocalObjectMethodCaller<TRtType>
        : MethodCaller<TRtType>, ILocalObjectMethodCallerInternal<TRtType>
        where TRtType : class
    {
        /// <summary>Constructor</summary>
        /// <param name="objectName">The name of the object to call</param>
        /// <param name="methodName">The name of the method to call</param>
        /// <param name="localObjectMethodCallerType">The object type</param>
        /// <param name="ilGenerator">Il generator</param>
        /// <param name="returnObject">The return object</param>
        /// <param name="classBodyCreator">The class body creator</param>
        /// <param name="constructorBodyCreator">Constructor body creator</param>
        public LocalObjectMethodCaller(string objectName, string methodName,
            LocalObjectMethodCallerType localObjectMethodCallerType, ILGenerator ilGenerator, TRtType returnObject,
            IClassBodyCreatorInternal classBodyCreator, IConstructorBodyCreatorInternal constructorBodyCreator)
            : base(null, methodName, ilGenerator, returnObject, classBodyCreator, constructorBodyCreator)
        {
            // The object name is checked as a local name whichever kind of target it refers to, so
            // fields and parameters must also pass that check.
            InputValidation.ThrowIfInvalidLocalName(objectName, nameof(objectName));
            ObjectName = objectName;
            LocalObjectMethodCallerType = localObjectMethodCallerType;
        }

        /// <summary>Constructor</summary>
        /// <param name="objectName">The name of the object to call</param>
        /// <param name="methodName">The name of the method to call</param>
        /// <param name="localObjectMethodCallerType">The object type</param>
        /// <param name="ilGenerator">Il generator</param>
        /// <param name="returnObject">The return object</param>
        /// <param name="classBodyCreator">The class body creator</param>
        /// <param name="methodBodyCreator">The method body creator</param>
        public LocalObjectMethodCaller(string objectName, string methodName,
            LocalObjectMethodCallerType localObjectMethodCallerType, ILGenerator ilGenerator, TRtType returnObject,
            IClassBodyCreatorInternal classBodyCreator, IMethodBodyCreatorInternal methodBodyCreator)
            : base(null, methodName, ilGenerator, returnObject, classBodyCreator, methodBodyCreator)
        {
            // This overload differs only in handing the base a method body creator, so the null
            // check can later read that method's return type.
            InputValidation.ThrowIfInvalidLocalName(objectName, nameof(objectName));
            ObjectName = objectName;
            LocalObjectMethodCallerType = localObjectMethodCallerType;
        }

        /// <summary>Gets the local object method caller type</summary>
        public LocalObjectMethodCallerType LocalObjectMethodCallerType { get; }

        /// <summary>Gets the name of the object</summary>
        public string ObjectName { get; }

        /// <summary>Indicates whether a call is made to ensure the object is not null before invoking</summary>
        public bool ShouldCheckForNullBeforeCall { get; private set; }

        /// <summary>Method to output the contents of the method into IL</summary>
        /// <returns>The return object</returns>
        public override TRtType Produce()
        {
            // Runs before the target object is loaded, so anything it pushes sits beneath the
            // object on the stack; when the result goes to a field, OutputCheckForNull pops that
            // extra value again.
            OutputClassMethodReturnThisPointer();

            // Stays null when no matching method is found, or when neither body creator is set for
            // a local or parameter; either way Produce ends in MissingMethodException.
            MethodInfo method = null;
            switch (LocalObjectMethodCallerType)
            {
                case LocalObjectMethodCallerType.Field:
                    // An unknown field name throws at once, before any method lookup.
                    if (ClassBodyCreator.TryGetFieldBuilder(ObjectName, out var fieldBuilder))
                    {
                        if (ConstructorBodyCreator != null)
                            ConstructorBodyCreator.LoadFieldAndBoxToType(fieldBuilder.FieldType, ObjectName);
                        else if (MethodBodyCreator != null)
                            MethodBodyCreator.LoadFieldAndBoxToType(fieldBuilder.FieldType, ObjectName);

                        // The lookup uses the field's declared type and the types queued in
                        // MethodParameters; for example, an int and a string queued means
                        // MethodName(int, string) is searched. Callvirt still dispatches to any
                        // override at run time.
                        method = fieldBuilder.FieldType.GetMethod(MethodName,
                            BindingFlags,
                            null,
                            MethodParameters.Select(x => x.ParameterType).ToArray(),
                            null);
                        // Type.GetMethod on an interface does not search the interfaces it
                        // inherits, so each of them is tried in turn and the first match wins.
                        if (method == null && fieldBuilder.FieldType.IsInterface
                        ) // check if interface and its interfaces for the method
                            foreach (var fieldBuilderInterface in fieldBuilder.FieldType.GetInterfaces())
                            {
                                method = fieldBuilderInterface.GetMethod(MethodName,
                                    BindingFlags,
                                    null,
                                    MethodParameters.Select(x => x.ParameterType).ToArray(),
                                    null);
                                if (method != null)
                                    break;
                            }
                    }
                    else
                        throw new InvalidOperationException("The field " + ObjectName + " does not exist");

                    break;
                case LocalObjectMethodCallerType.Local:
                {
                    if (ConstructorBodyCreator != null)
                    {
                        // Locals are looked up only in the constructor body when one is present;
                        // the method body is not consulted in that case.
                        if (ConstructorBodyCreator.TryGetLocal(ObjectName, out var localValue))
                        {
                            ConstructorBodyCreator.LoadLocalAndBoxToType(localValue.LocalType, ObjectName);
                            // Resolution is by the local's declared type, exactly as for fields.
                            method = localValue.LocalType.GetMethod(MethodName,
                                BindingFlags,
                                null,
                                MethodParameters.Select(x => x.ParameterType).ToArray(),
                                null);
                            // Same inherited-interface fallback as for fields, needed because the
                            // declared type may be an interface that only inherits the method.
                            if (method == null && localValue.LocalType.IsInterface
                            ) // check if interface and its interfaces for the method
                                foreach (var localInterface in localValue.LocalType.GetInterfaces())
                                {
                                    method = localInterface.GetMethod(MethodName,
                                        BindingFlags,
                                        null,
                                        MethodParameters.Select(x => x.ParameterType).ToArray(),
                                        null);
                                    if (method != null)
                                        break;
                                }
                        }
                        else
                            throw new InvalidOperationException("The local " + ObjectName + " does not exist");
                    }
                    else if (MethodBodyCreator != null)
                    {
                        // Reached only when no constructor body creator is set; a missing local
                        // here throws just as it does in the constructor branch.
                        if (MethodBodyCreator.TryGetLocal(ObjectName, out var localValue))
                        {
                            MethodBodyCreator.LoadLocalAndBoxToType(localValue.LocalType, ObjectName);
                            method = localValue.LocalType.GetMethod(MethodName,
                                BindingFlags,
                                null,
                                MethodParameters.Select(x => x.ParameterType).ToArray(),
                                null);
                            if (method == null && localValue.LocalType.IsInterface
                            ) // check if interface and its interfaces for the method
                                foreach (var localInterface in localValue.LocalType.GetInterfaces())
                                {
                                    method = localInterface.GetMethod(MethodName,
                                        BindingFlags,
                                        null,
                                        MethodParameters.Select(x => x.ParameterType).ToArray(),
                                        null);
                                    if (method != null)
                                        break;
                                }
                        }
                        else
                            throw new InvalidOperationException("The local " + ObjectName + " does not exist");
                    }

                    break;
                }
                case LocalObjectMethodCallerType.Parameter:
                {
                    if (ConstructorBodyCreator != null)
                    {
                        // Parameters come from the constructor's own parameter list, reached
                        // through the body creator's ConstructorCreator.
                        if (ConstructorBodyCreator.ConstructorCreator.TryGetParameter(ObjectName,
                                out var methodParameter))
                        {
                            // Puts the parameter object in place as the call target before the
                            // method is looked up.
                            ConstructorBodyCreator.StoreParameterOnStackAndBox(methodParameter.ParameterType, ObjectName);
                            method = methodParameter.ParameterType.GetMethod(MethodName,
                                BindingFlags,
                                null,
                                MethodParameters.Select(x => x.ParameterType).ToArray(),
                                null);
                            // Inherited interfaces are searched here too when the parameter's type
                            // is an interface.
                            if (method == null && methodParameter.ParameterType.IsInterface
                            ) // check if interface and its interfaces for the method
                                foreach (var parameterInterface in methodParameter.ParameterType.GetInterfaces())
                                {
                                    method = parameterInterface.GetMethod(MethodName,
                                        BindingFlags,
                                        null,
                                        MethodParameters.Select(x => x.ParameterType).ToArray(),
                                        null);
                                    if (method != null)
                                        break;
                                }
                        }
                        else
                            throw new InvalidOperationException("The local " + ObjectName + " does not exist");
                    }
                    else if (MethodBodyCreator != null)
                    {
                        // In a method body the parameter is looked up through MethodCreator
                        // instead.
                        if (MethodBodyCreator.MethodCreator.TryGetParameter(ObjectName, out var methodParameter))
                        {
                            MethodBodyCreator.StoreParameterOnStackAndBox(methodParameter.ParameterType, ObjectName);
                            method = methodParameter.ParameterType.GetMethod(MethodName,
                                BindingFlags,
                                null,
                                MethodParameters.Select(x => x.ParameterType).ToArray(),
                                null);
                            if (method == null && methodParameter.ParameterType.IsInterface
                            ) // check if interface and its interfaces for the method
                                foreach (var parameterInterface in methodParameter.ParameterType.GetInterfaces())
                                {
                                    method = parameterInterface.GetMethod(MethodName,
                                        BindingFlags,
                                        null,
                                        MethodParameters.Select(x => x.ParameterType).ToArray(),
                                        null);
                                    if (method != null)
                                        break;
                                }
                        }
                        else
                            throw new InvalidOperationException("The local " + ObjectName + " does not exist");
                    }

                    break;
                }
            }

            // The null check must come before the arguments are pushed; the early-return path then
            // only has the target object, and perhaps the this pointer, to pop.
            OutputCheckForNull();
            // Arguments go on the stack above the target object, in the order callvirt expects.
            OutputMethodParameters();
            if (method != null)
            {
                // OptionParameters are passed as EmitCall's optional parameter types, which apply
                // to variable-argument calls; with none, null is passed.
                if (OptionParameters.Any())
                    IlGenerator.EmitCall(OpCodes.Callvirt, method, OptionParameters.ToArray());
                else
                    IlGenerator.EmitCall(OpCodes.Callvirt, method, null);
                // The base then deals with the call's result, for example storing it in a field or
                // local.
                OutputMethodReturn();
                return ReturnObject;
            }

            // No call is emitted when resolution fails; the message comes from the base class.
            throw new MissingMethodException(CreateExceptionMessage());
        }

        /// <summary>
        ///     Method to cause the generator to output a call to see if the object is not null before calling the method
        ///     on the object
        /// </summary>
        /// <returns>The local object method caller</returns>
        public ILocalObjectMethodCaller<TRtType> CheckForNullBeforeCall()
        {
            // Must be called before Produce, since Produce reads the flag only once while
            // emitting.
            ShouldCheckForNullBeforeCall = true;
            return this;
        }

        private void OutputCheckForNull()
        {
            // With the flag unset nothing is emitted, and a null target is left to fail at the
            // call.
            if (!ShouldCheckForNullBeforeCall)
                return;

            var nullLabel = IlGenerator.DefineLabel();
            // Brtrue_S consumes the duplicate and jumps to nullLabel when the reference is
            // non-null, so the label marks where the normal call path resumes. The original
            // reference is kept for the call.
            IlGenerator.Emit(OpCodes.Dup);
            IlGenerator.Emit(OpCodes.Brtrue_S, nullLabel);
            // On the null path this drops the original target reference, which leaves the stack as
            // it was before the object was loaded.
            IlGenerator.Emit(OpCodes.Pop);
            if (MethodCallerReturn?.MethodCallerReturnType == MethodCallerReturnType.Field)
                IlGenerator.Emit(OpCodes.Pop); // the this pointer pushed for storing the result
            // In a constructor no method creator is set, so returnType is null and the null path
            // ends in a bare ret.
            var returnType = MethodBodyCreator?.MethodCreator.ReturnType;
            if (returnType != null && returnType != typeof(void))
            {
                // a method with a return type returns the default value of that type
                if (returnType.IsValueType)
                {
                    // Activator.CreateInstance on a value type gives its zeroed default, so an
                    // int-returning method returns 0 and a bool-returning method returns false.
                    // Unbox_Any turns the boxed result back into the return type.
                    IlGenerator.Emit(OpCodes.Ldtoken, returnType);
                    IlGenerator.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle)));
                    IlGenerator.Emit(OpCodes.Call, typeof(Activator).GetMethod(nameof(Activator.CreateInstance), new[] { typeof(Type) }));
                    IlGenerator.Emit(OpCodes.Unbox_Any, returnType);
                }
                else
                    IlGenerator.Emit(OpCodes.Ldnull);
            }
            // Leaves the generated method early, so the call and everything emitted after it are
            // skipped. The short branch reaches at most about 23 bytes here (two pops, four
            // five-byte instructions and ret), within its signed-byte range.
            IlGenerator.Emit(OpCodes.Ret);
            // Marking the label after the ret places the non-null path straight after the
            // early-return block, where OutputMethodParameters continues emitting.
            IlGenerator.MarkLabel(nullLabel);
        }
    }
}
