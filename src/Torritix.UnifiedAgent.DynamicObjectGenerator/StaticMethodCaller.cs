/*
 * Builds the IL for a call to a named method on a given type, from inside a constructor body or a
 * method body being generated. Callers first describe the arguments (from parameters, fields,
 * locals, constants or the stack), the binding flags and where the result goes. Produce then
 * emits, in order, a this pointer when the result targets a field, the argument loads, the call
 * and the result store. Each load and store is delegated to whichever body creator the instance
 * was built with. A failed reflection lookup throws MissingMethodException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public class StaticMethodCaller<TRtType> : IStaticMethodCallerInternal<TRtType>
        where TRtType : class
    {
        /// <summary>
        /// The shared constructor is private, so every instance goes through one of the two public
        /// ones and has exactly one body creator set.
        /// </summary>
        private StaticMethodCaller(Type methodDeclarer, string methodName, ILGenerator ilGenerator, TRtType returnObject, IClassBodyCreatorInternal classBodyCreator)
        {
            InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));

            MethodName = methodName;

            OptionParameters = new List<Type>();

            IlGenerator = ilGenerator ?? throw new ArgumentNullException(nameof(ilGenerator));

            ReturnObject = returnObject ?? throw new ArgumentNullException(nameof(returnObject));

            ClassBodyCreator = classBodyCreator ?? throw new ArgumentNullException(nameof(classBodyCreator));

            MethodDeclarer = methodDeclarer;

            MethodParameters = new List<IMethodCallerParameters>();
        }

        /// <summary>
        /// Used from constructor bodies; loads and stores go through the constructor body creator.
        /// </summary>
        public StaticMethodCaller(Type methodDeclarer, string methodName, ILGenerator ilGenerator,
            TRtType returnObject, IClassBodyCreatorInternal classBodyCreator, IConstructorBodyCreatorInternal constructorBodyCreator) :
            this(methodDeclarer, methodName, ilGenerator, returnObject, classBodyCreator)
        {
            ConstructorBodyCreator = constructorBodyCreator ?? throw new ArgumentNullException(nameof(constructorBodyCreator));
        }

        /// <summary>
        /// Used from method bodies; loads and stores go through the method body creator.
        /// </summary>
        public StaticMethodCaller(Type methodDeclarer, string methodName, ILGenerator ilGenerator,
            TRtType returnObject, IClassBodyCreatorInternal classBodyCreator, IMethodBodyCreatorInternal methodBodyCreatorInternal) :
            this(methodDeclarer, methodName, ilGenerator, returnObject, classBodyCreator)
        {
            MethodBodyCreator = methodBodyCreatorInternal ??  throw new ArgumentNullException(nameof(methodBodyCreatorInternal));
        }

        public virtual TRtType Produce()
        {
            // The order matters: the this pointer must sit below the result for stfld, and the
            // arguments must be on the stack before the call.
            OutputClassMethodReturnThisPointer();

            OutputMethodParameters();
            // The lookup uses the exact parameter types, in the order they were added, together
            // with BindingFlags. Those flags start empty, so PublicMethod or NonPublicMethod, and
            // StaticMethod or InstanceMethod, must be called or reflection finds no method.
            var method = MethodDeclarer.GetMethod(MethodName, BindingFlags, null, MethodParameters.Select(x => x.ParameterType).ToArray(), null);
            if (method != null)
            {
                // EmitCall passes OptionParameters as the extra argument types of a varargs call;
                // with none added the array is empty.
                IlGenerator.EmitCall(OpCodes.Call, method, OptionParameters.ToArray());
                OutputMethodReturn();
                return ReturnObject;
            }
            throw new MissingMethodException(CreateExceptionMessage());
        }

        /// <summary>
        /// Lists the argument types separated by commas, e.g. "The method Foo with parameters:
        /// System.String, System.Int32 was not found.", or NONE when there are no arguments.
        /// </summary>
        public string CreateExceptionMessage()
        {
            var sb = new StringBuilder();
            sb.Append("The method " + MethodName + " with parameters: ");
            if (MethodParameters.Any())
            {
                // The flag puts a separator before every parameter except the first.
                var firstParameter = true;
                foreach (var parameter in MethodParameters)
                {
                    if (!firstParameter)
                    {
                        sb.Append(", ");
                    }

                    firstParameter = false;
                    sb.Append(parameter.ParameterType);
                }
            }
            else
            {
                sb.Append("NONE");
            }

            sb.Append(" was not found.");
            return sb.ToString();
        }

        public IMethodBodyCreatorInternal MethodBodyCreator { get; }

        public IConstructorBodyCreatorInternal ConstructorBodyCreator { get; }

        public IClassBodyCreatorInternal ClassBodyCreator { get; }

        public List<IMethodCallerParameters> MethodParameters { get; }

        /// <summary>
        /// Arguments are pushed in the order they were added, which must match the target's
        /// parameter order.
        /// </summary>
        public virtual void OutputMethodParameters()
        {
            foreach (var methodParameter in MethodParameters)
            {
                // The constructor body creator is checked first; each branch forwards the same
                // per-kind load to whichever body creator this instance was built with.
                if (ConstructorBodyCreator != null)
                {
                    switch (methodParameter.MethodCallerParameterType)
                    {
                        // A stack argument emits nothing, because its value is expected to be on
                        // the evaluation stack already.
                        case MethodCallerParameterType.Stack:
                            // nothing to do
                            break;
                        case MethodCallerParameterType.Parameter:
                            // Parameter, field and local names are carried in the Parameter object
                            // and turned back into strings with ToString.
                            ConstructorBodyCreator.StoreParameterOnStackAndBox(methodParameter.ParameterType, methodParameter.Parameter.ToString());
                            break;
                        case MethodCallerParameterType.Field:
                            ConstructorBodyCreator.LoadFieldAndBoxToType(methodParameter.ParameterType, methodParameter.Parameter.ToString());
                            break;
                        case MethodCallerParameterType.Local:
                            ConstructorBodyCreator.LoadLocalAndBoxToType(methodParameter.ParameterType, methodParameter.Parameter.ToString());
                            break;
                        // A constant object is pushed through LoadField, which emits ldstr for a
                        // string.
                        case MethodCallerParameterType.ObjectType:
                            ConstructorBodyCreator.LoadField(methodParameter.Parameter);
                            break;
                    }
                }
                else if (MethodBodyCreator != null)
                {
                    switch (methodParameter.MethodCallerParameterType)
                    {
                        case MethodCallerParameterType.Stack:
                            // nothing to do
                            break;
                        case MethodCallerParameterType.Parameter:
                            MethodBodyCreator.StoreParameterOnStackAndBox(methodParameter.ParameterType, methodParameter.Parameter.ToString());
                            break;
                        case MethodCallerParameterType.Field:
                            MethodBodyCreator.LoadFieldAndBoxToType(methodParameter.ParameterType, methodParameter.Parameter.ToString());
                            break;
                        case MethodCallerParameterType.Local:
                            MethodBodyCreator.LoadLocalAndBoxToType(methodParameter.ParameterType, methodParameter.Parameter.ToString());
                            break;
                        case MethodCallerParameterType.ObjectType:
                            MethodBodyCreator.LoadField(methodParameter.Parameter);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Set by the StoreResultIn methods; the last one called replaces any earlier choice.
        /// </summary>
        public IMethodCallerReturn MethodCallerReturn { get; set; }

        /// <summary>
        /// There are three outcomes. With no target and no throwaway flag, the result stays on the
        /// stack for later steps. With only the flag, it is popped. With a target, it is stored,
        /// and the target wins even if the flag is also set.
        /// </summary>
        public void OutputMethodReturn()
        {
            // Early return if really don't want to output anything
            if (MethodCallerReturn == null && !ThrowawayReturn) return;

            // Output the Pop instruction to ignore return value
            if (MethodCallerReturn == null && ThrowawayReturn)
            {
                IlGenerator.Emit(OpCodes.Pop);
                return;
            }

            // For example, StoreResultInLocal(typeof(int), "count") makes this step store the call
            // result into the local named count through the body creator.
            if (ConstructorBodyCreator != null)
            {
                switch (MethodCallerReturn.MethodCallerReturnType)
                {
                    case MethodCallerReturnType.Parameter:
                        ConstructorBodyCreator.StoreValueInParameter(MethodCallerReturn.ReturnContainerType, MethodCallerReturn.ReturnContainerName);
                        break;
                    case MethodCallerReturnType.Field:
                        ConstructorBodyCreator.StoreValueInField(MethodCallerReturn.ReturnContainerType, MethodCallerReturn.ReturnContainerName);
                        break;
                    case MethodCallerReturnType.Local:
                        ConstructorBodyCreator.StoreValueInLocal(MethodCallerReturn.ReturnContainerType, MethodCallerReturn.ReturnContainerName);
                        break;
                }
            }
            else if (MethodBodyCreator != null)
            {
                switch (MethodCallerReturn.MethodCallerReturnType)
                {
                    case MethodCallerReturnType.Parameter:
                        MethodBodyCreator.StoreValueInParameter(MethodCallerReturn.ReturnContainerType, MethodCallerReturn.ReturnContainerName);
                        break;
                    case MethodCallerReturnType.Field:
                        MethodBodyCreator.StoreValueInField(MethodCallerReturn.ReturnContainerType, MethodCallerReturn.ReturnContainerName);
                        break;
                    case MethodCallerReturnType.Local:
                        MethodBodyCreator.StoreValueInLocal(MethodCallerReturn.ReturnContainerType, MethodCallerReturn.ReturnContainerName);
                        break;
                }
            }
        }

        /// <summary>
        /// Only a field target needs this: stfld expects the object beneath the value, so this
        /// (argument 0) must be pushed before the arguments and the call. Parameter and local
        /// stores need no object reference.
        /// </summary>
        public void OutputClassMethodReturnThisPointer()
        {
            if (MethodCallerReturn == null) return;
            if (ConstructorBodyCreator != null)
            {
                switch (MethodCallerReturn.MethodCallerReturnType)
                {
                    case MethodCallerReturnType.Field:
                        IlGenerator.Emit(OpCodes.Ldarg_0);
                        break;
                }
            }
            else if (MethodBodyCreator != null)
            {
                switch (MethodCallerReturn.MethodCallerReturnType)
                {
                    case MethodCallerReturnType.Field:
                        IlGenerator.Emit(OpCodes.Ldarg_0);
                        break;
                }
            }
        }

        public string MethodName { get; }

        /// <summary>
        /// Extra argument types for a varargs call, filled by AddOptionalMethodParameter and passed
        /// to EmitCall.
        /// </summary>
        public List<Type> OptionParameters { get; }

        public ILGenerator IlGenerator { get; set; }

        public TRtType ReturnObject { get; }

        /// <summary>
        /// Accumulated with bitwise OR by the visibility and static/instance methods; nothing
        /// clears a flag once it is set.
        /// </summary>
        public BindingFlags BindingFlags { get; set; }

        public Type MethodDeclarer { get; }

        /// <summary>
        /// When set without a result target, OutputMethodReturn pops the call's result.
        /// </summary>
        public bool ThrowawayReturn { get; set; }

        public IStaticMethodCaller<TRtType> AddMethodParameterFromParameter<TParameterType>(string parameterName)
        {
            return AddMethodParameterFromParameter(typeof(TParameterType), parameterName);
        }

        /// <summary>
        /// Each AddMethodParameter call appends one argument. The type given both selects the
        /// overload and, for field and local sources, decides whether the loaded value is boxed.
        /// </summary>
        public IStaticMethodCaller<TRtType> AddMethodParameterFromParameter(Type parameterType, string parameterName)
        {
            InputValidation.ThrowIfInvalidParameterName(parameterName, nameof(parameterName));
            MethodParameters.Add(new MethodCallerParameters(parameterType, MethodCallerParameterType.Parameter, parameterName));
            return this;
        }

        public IStaticMethodCaller<TRtType> AddMethodParameterFromField<TParameterType>(string fieldName)
        {
            return AddMethodParameterFromField(typeof(TParameterType), fieldName);
        }

        public IStaticMethodCaller<TRtType> AddMethodParameterFromField(Type parameterType, string fieldName)
        {
            InputValidation.ThrowIfInvalidFieldName(fieldName, nameof(fieldName));
            MethodParameters.Add(new MethodCallerParameters(parameterType, MethodCallerParameterType.Field, fieldName));
            return this;
        }

        public IStaticMethodCaller<TRtType> AddMethodParameterFromLocal<TParameterType>(string localName)
        {
            return AddMethodParameterFromLocal(typeof(TParameterType), localName);
        }

        public IStaticMethodCaller<TRtType> AddMethodParameterFromLocal(Type parameterType, string localName)
        {
            InputValidation.ThrowIfInvalidLocalName(localName, nameof(localName));
            MethodParameters.Add(new MethodCallerParameters(parameterType, MethodCallerParameterType.Local, localName));
            return this;
        }

        public IStaticMethodCaller<TRtType> AddMethodParameterFromObject<TParameterType>(object parameterObject)
        {
            return AddMethodParameterFromObject(typeof(TParameterType), parameterObject);
        }

        /// <summary>
        /// The object itself is kept, not a name, and is later pushed as a constant.
        /// </summary>
        public IStaticMethodCaller<TRtType> AddMethodParameterFromObject(Type parameterType, object parameterObject)
        {
            MethodParameters.Add(new MethodCallerParameters(parameterType, MethodCallerParameterType.ObjectType, parameterObject));
            return this;
        }

        /// <summary>
        /// Only adds a type to the varargs list; it adds no argument load of its own.
        /// </summary>
        public IStaticMethodCaller<TRtType> AddOptionalMethodParameter<TParameterType>()
        {
            OptionParameters.Add(typeof(TParameterType));
            return this;
        }

        /// <summary>
        /// The null payload is never read, because stack arguments skip the load step; the type
        /// still takes part in overload matching.
        /// </summary>
        public IStaticMethodCaller<TRtType> AddMethodParameterFromStack<TParameterType>()
        {
            MethodParameters.Add(new MethodCallerParameters(typeof(TParameterType), MethodCallerParameterType.Stack, null));
            return this;
        }

        /// <summary>
        /// The flag methods can be combined; for example, PublicMethod().StaticMethod() gives
        /// Public | Static for the lookup.
        /// </summary>
        public IStaticMethodCaller<TRtType> NonPublicMethod()
        {
            BindingFlags |= BindingFlags.NonPublic;
            return this;
        }

        public IStaticMethodCaller<TRtType> PublicMethod()
        {
            BindingFlags |= BindingFlags.Public;
            return this;
        }

        public IStaticMethodCaller<TRtType> InstanceMethod()
        {
            BindingFlags |= BindingFlags.Instance;
            return this;
        }

        public IStaticMethodCaller<TRtType> StaticMethod()
        {
            BindingFlags |= BindingFlags.Static;
            return this;
        }

        /// <summary>
        /// The value type and name are validated here, so a bad target fails while the call is
        /// being built rather than at Produce.
        /// </summary>
        public IStaticMethodCaller<TRtType> StoreResultInParameter(Type valueType, string parameterName)
        {
            if (valueType == null) throw new ArgumentNullException(nameof(valueType));
            InputValidation.ThrowIfInvalidParameterName(parameterName, nameof(parameterName));
            MethodCallerReturn = new MethodCallerReturn(valueType, parameterName, MethodCallerReturnType.Parameter);
            return this;
        }

        public IStaticMethodCaller<TRtType> StoreResultInField(Type valueType, string fieldName)
        {
            if (valueType == null) throw new ArgumentNullException(nameof(valueType));
            InputValidation.ThrowIfInvalidFieldName(fieldName, nameof(fieldName));
            MethodCallerReturn = new MethodCallerReturn(valueType, fieldName, MethodCallerReturnType.Field);
            return this;
        }

        public IStaticMethodCaller<TRtType> StoreResultInLocal(Type valueType, string localName)
        {
            if (valueType == null) throw new ArgumentNullException(nameof(valueType));
            InputValidation.ThrowIfInvalidLocalName(localName, nameof(localName));
            MethodCallerReturn = new MethodCallerReturn(valueType, localName, MethodCallerReturnType.Local);
            return this;
        }

        /// <summary>
        /// Has no effect when a result target is also set, because the target takes precedence in
        /// OutputMethodReturn.
        /// </summary>
        public IStaticMethodCaller<TRtType> ThrowAwayResults()
        {
            ThrowawayReturn = true;
            return this;
        }
    }
}
