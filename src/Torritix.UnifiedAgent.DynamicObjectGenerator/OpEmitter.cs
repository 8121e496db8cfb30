/*
 * Shared base for the fluent IL emitters of constructor and method bodies: it owns the
 * ILGenerator, the class body whose fields it can read, and the named locals declared so far. The
 * concrete steps here push fields, locals and string constants onto the evaluation stack, boxing
 * when the requested type differs from the stored one, and declare locals by name; the abstract
 * members supply the storing and calling steps. Each call writes IL immediately, so the order of
 * calls is the order of the emitted instructions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection.Emit;
using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public abstract class OpEmitter<T> : IOpEmitterInternal<T>
    {
        /// <summary>
        /// The emitter is used to generate IL for later called upon
        /// </summary>
        public ILGenerator ILGenerator { get; set; }

        /// <summary>
        /// The containing class owning the class level local information
        /// </summary>
        public IClassBodyCreatorInternal ClassBodyCreator { get; }

        /// <summary>
        /// Container for all the locals and their indexes
        /// </summary>
        public List<ILocalValue> LocalList { get; }

        /// <summary>
        /// Attempt to get the localNumber of the provided local name
        /// </summary>
        /// <param name="localName">local variable name within the scope</param>
        /// <param name="localNumber">if successful the local number for use</param>
        /// <returns>true/false if successful</returns>
        public bool TryGetLocalNumber(string localName, out byte localNumber)
        {
            // The out value is reset first, so a failed lookup reports 0, which is also a valid
            // local index; only the return value tells the two apart.
            localNumber = 0;
            if (string.IsNullOrWhiteSpace(localName)) return false;
            if (!TryGetLocal(localName, out var local)) return false;
            localNumber = local.LocalNumber;
            return true;
        }

        /// <summary>
        /// Attempt to get the local value based on the provided local name
        /// </summary>
        /// <param name="localName">local variable name within the scope</param>
        /// <param name="localValue">if successful the local value</param>
        /// <returns>true/false if successful</returns>
        public bool TryGetLocal(string localName, out ILocalValue localValue)
        {
            localValue = null;
            if (string.IsNullOrWhiteSpace(localName)) return false;
            // Names are compared exactly and case-sensitively and the first match wins;
            // CreateLocal never adds a second entry for a name it already holds.
            localValue = LocalList.Find(x => x.LocalName == localName);
            return localValue != null;
        }

        public IOpEmitter<T> ReturnFromMethod()
        {
            ILGenerator.Emit(OpCodes.Ret);
            return this;
        }

        public abstract T StoreParameterInField(string parameterName, string fieldName);

        public IOpEmitter<T> LoadFieldAndBoxToType(Type parameterType, string fieldName)
        {
            if (parameterType == null) throw new ArgumentNullException(nameof(parameterType));
            InputValidation.ThrowIfInvalidFieldName(fieldName, nameof(fieldName));
            if (ClassBodyCreator.TryGetFieldBuilder(fieldName, out var fieldBuilder))
            {
                // Static fields load directly with ldsfld; instance fields first push this
                // (argument 0), because ldfld pops the owning object.
                if (fieldBuilder.IsStatic)
                {
                    ILGenerator.Emit(OpCodes.Ldsfld, fieldBuilder);
                }
                else
                {
                    ILGenerator.Emit(OpCodes.Ldarg_0);
                    ILGenerator.Emit(OpCodes.Ldfld, fieldBuilder);
                }
                // The field is boxed with its own type whenever the requested type differs from
                // it; for example, an int field requested as object emits ldfld and then box
                // Int32.
                if (parameterType != fieldBuilder.FieldType) ILGenerator.Emit(OpCodes.Box, fieldBuilder.FieldType);
            }
            else
            {
                throw new MissingFieldException("The fieldName value of " + fieldName + " does not match any defined fields");
            }
            return this;
        }

        public IOpEmitter<T> LoadLocalAndBoxToType(Type parameterType, string localName)
        {
            if (parameterType == null) throw new ArgumentNullException(nameof(parameterType));
            InputValidation.ThrowIfInvalidLocalName(localName, nameof(localName));

            if (TryGetLocal(localName, out var local))
            {
                // Indexes 0 to 3 use the one-byte short opcodes; higher indexes use ldloc.s with
                // the index as a byte operand, so a local at index 7 emits ldloc.s 7.
                switch (local.LocalNumber)
                {
                    case 0: ILGenerator.Emit(OpCodes.Ldloc_0);
                        break;
                    case 1: ILGenerator.Emit(OpCodes.Ldloc_1);
                        break;
                    case 2: ILGenerator.Emit(OpCodes.Ldloc_2);
                        break;
                    case 3: ILGenerator.Emit(OpCodes.Ldloc_3);
                        break;
                    default: ILGenerator.Emit(OpCodes.Ldloc_S, local.LocalNumber);
                        break;
                }
                // The same rule applies as for fields: boxing happens whenever the requested type
                // differs from the local's declared type.
                if (parameterType != local.LocalType) ILGenerator.Emit(OpCodes.Box, local.LocalType);
            }
            else
            {
                throw new MissingFieldException("The localName value of " + localName + " does not match any defined locals");
            }
            return this;
        }

        /// <summary>
        /// Pushes a constant value rather than a field, and handles string values only, which are
        /// emitted with ldstr.
        /// </summary>
        public IOpEmitter<T> LoadField(object value)
        {
            if (value is string stringValue)
            {
                ILGenerator.Emit(OpCodes.Ldstr, stringValue);
            }
            else
            {
                throw new NotImplementedException();
            }
            return this;
        }

        public IOpEmitter<T> CreateLocal<TType>(string localName)
        {
            InputValidation.ThrowIfInvalidLocalName(localName, nameof(localName));
            // Declaring the same name again with the same type does nothing, so repeated calls are
            // harmless; a different type raises DuplicateNameException instead of adding a second
            // local.
            if (TryGetLocal(localName, out var localValue))
            {
                if (typeof(TType) != localValue.LocalType)
                {
                    throw new DuplicateNameException($"A local variable of the same name {localName} already exist but is defined as a different type {localValue.LocalType}, but expected type {typeof(TType)}");
                }
            }
            else
            {
                var localBuilder = ILGenerator.DeclareLocal(typeof(TType));
                // Debug names are attached only when the module has a symbol writer, that is, when
                // it emits symbols.
                if (ClassBodyCreator.ClassCreator.ModuleBuilder.GetSymWriter() != null) localBuilder.SetLocalSymInfo(localName);
                // The local's index is recorded as a byte, the operand width that ldloc.s takes.
                LocalList.Add(new LocalValue<TType>(localName, (byte)localBuilder.LocalIndex));
            }
            return this;
        }

        public abstract T StoreParameterInLocal(string parameterName, string localName);

        public abstract IStaticMethodCaller<IOpEmitter<T>> CallStaticMethod(Type methodDeclarer, string methodName);

        public abstract IMethodCaller<IOpEmitter<T>> CallConstructor(Type methodDeclarer);

        public abstract IMethodCaller<IOpEmitter<T>> CallClassMethod(string methodName);

        /// <summary>
        /// Emits throw, which expects an exception object already on the stack, and ends the fluent
        /// chain by returning to the class body.
        /// </summary>
        public IClassBodyCreator ThrowException()
        {
            ILGenerator.Emit(OpCodes.Throw);
            return ClassBodyCreator;
        }

        public abstract T StoreParameterOnStackAndBox(Type parameterType, string parameterName);

        public abstract INewObjectCreator<IOpEmitter<T>> CreateNewObject(Type methodDeclarer);

        public abstract T StoreValueInField(Type valueType, string fieldName);

        public abstract T StoreValueInLocal(Type valueType, string localName);

        public abstract T StoreValueInParameter(Type valueType, string parameterName);

        public abstract ILocalObjectMethodCaller<IOpEmitter<T>> CallMethodOnField(string fieldName, string methodName);

        public abstract ILocalObjectMethodCaller<IOpEmitter<T>> CallMethodOnParameter(string parameterName, string methodName);

        public abstract ILocalObjectMethodCaller<IOpEmitter<T>> CallMethodOnLocal(string localName, string methodName);

        public abstract IMethodCaller<IOpEmitter<T>> CallMethod(Type methodDeclarer, string methodName);

        /// <summary>
        /// Ends the body's fluent chain and hands control back to the class body creator; no IL is
        /// emitted.
        /// </summary>
        public IClassBodyCreator Produce()
        {
            return ClassBodyCreator;
        }

        public abstract IOpEmitter<T> ReturnParameter(Type returnType, string parameterName);

        /// <summary>
        /// Both dependencies are required. The local list starts empty and belongs to this emitter,
        /// so names declared here are not seen by other emitters.
        /// </summary>
        protected OpEmitter(ILGenerator generator, IClassBodyCreatorInternal classCreator)
        {
            ILGenerator = generator ?? throw new ArgumentNullException(nameof(generator));
            ClassBodyCreator = classCreator ?? throw new ArgumentNullException(nameof(classCreator));
            LocalList = new List<ILocalValue>();
        }

    }
}
