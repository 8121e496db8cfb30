/*
 * Emits the IL body of one method defined by MethodCreator, as a fluent builder over that
 * MethodBuilder's ILGenerator. Parameter names are resolved to argument slots through the owning
 * IMethodCreatorInternal. Field names are resolved through the shared class body creator, and
 * local names through the inherited local lookup. Each call appends instructions in the order it
 * is made, so any operand a store or call consumes must already have been pushed by earlier calls.
 * Method calls and object creation are handed to caller objects that write into the same
 * ILGenerator and receive this instance as the object to return, so chaining continues on this
 * body.
 */
using System;
using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
	public class MethodBodyCreator : OpEmitter<IMethodBodyCreator>, IMethodBodyCreatorInternal
	{
		/// <summary>
		/// Passed as the method name by CallConstructor; MethodCaller.Produce compares against the
		/// same literal to choose its constructor branch.
		/// </summary>
		private const string ConstructorName = ".ctor";
		/// <summary>
		/// The null checks run inside the base-call arguments because the base constructor executes
		/// before this body and would otherwise dereference a null builder or creator; either null
		/// gives ArgumentNullException.
		/// </summary>
		public MethodBodyCreator(MethodBuilder methodBuilder, IMethodCreatorInternal methodCreator) : base(PassThroughNonNull(methodBuilder).GetILGenerator(), PassThroughNonNull(methodCreator).ClassBodyCreator)
		{
			this.MethodBuilder = methodBuilder;
			this.MethodCreator = methodCreator;
		}

		private static IMethodCreatorInternal PassThroughNonNull(IMethodCreatorInternal methodCreator)
		{
			if (methodCreator == null)
			{
				throw new ArgumentNullException(nameof(methodCreator));
			}

			return methodCreator;
		}

		private static MethodBuilder PassThroughNonNull(MethodBuilder methodBuilder)
		{
			if (methodBuilder == null)
			{
				throw new ArgumentNullException(nameof(methodBuilder));
			}

			return methodBuilder;
		}

		public MethodBuilder MethodBuilder { get; set; }

		public IMethodCreatorInternal MethodCreator { get; }

		/// <summary>
		/// Pushes the named argument, boxes it when the requested return type differs from its
		/// declared type, then emits Ret, so this ends the emitted method. A void method
		/// (ReturnType null) throws InvalidOperationException before anything is emitted.
		/// </summary>
		public override IOpEmitter<IMethodBodyCreator> ReturnParameter(Type returnType, string parameterName)
		{
			if (returnType == null)
			{
				throw new ArgumentNullException(nameof(returnType));
			}

			InputValidation.ThrowIfInvalidParameterName(parameterName, nameof(parameterName));

			if (MethodCreator.ReturnType == null)
				throw new InvalidOperationException("A method without a return type (void) cannot return a value.");

			// ReSharper disable once InlineOutVariableDeclaration
			byte parameterNumber;

			// Numbers come from MethodCreator: for an instance method the declared index is
			// shifted by one, so the second declared parameter (index 1) becomes slot 2 and emits
			// Ldarg_2, while "this" maps to slot 0.
			if (MethodCreator.TryGetParameterNumber(parameterName, out parameterNumber))
			{
				switch (parameterNumber)
				{
					// Slots 0 to 3 have dedicated short opcodes; higher slots fall to Ldarg_S,
					// whose operand is the byte slot number.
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

				IMethodParameter methodParameter;

				// If no entry in the parameter list has this name, no Box is emitted and the
				// loaded value is returned as is.
				if (MethodCreator.TryGetParameter(parameterName, out methodParameter))
				{
					if (returnType != methodParameter.ParameterType)
					{
						// Boxing uses the parameter's declared type; for example an int parameter
						// returned as object is boxed as Int32.
						ILGenerator.Emit(OpCodes.Box, methodParameter.ParameterType);
					}
				}

				ILGenerator.Emit(OpCodes.Ret);
			}
			else
				throw new ArgumentException(String.Format("The {0} was out of bounds for the length of parameters provided", parameterNumber));

			return this;
		}

		/// <summary>
		/// The load and any boxing to the method's return type are done by the inherited
		/// LoadFieldAndBoxToType; the Ret that follows ends the method.
		/// </summary>
		public IMethodBodyCreator ReturnField(string fieldName)
		{
			if (MethodCreator.ReturnType == null)
				throw new InvalidOperationException("A method without a return type (void) cannot return a value.");

			LoadFieldAndBoxToType(MethodCreator.ReturnType, fieldName);
			ILGenerator.Emit(OpCodes.Ret);
			return this;
		}

		/// <summary>
		/// The parameter name is resolved before the field, so an unknown parameter is reported
		/// even when the field is also unknown.
		/// </summary>
		public override IMethodBodyCreator StoreParameterInField(string parameterName, string fieldName)
		{
			InputValidation.ThrowIfInvalidParameterName(parameterName, nameof(parameterName));
			InputValidation.ThrowIfInvalidFieldName(fieldName, nameof(fieldName));

			// ReSharper disable once InlineOutVariableDeclaration
			byte parameterNumber;

			if (MethodCreator.TryGetParameterNumber(parameterName, out parameterNumber))
			{
				// ReSharper disable once InlineOutVariableDeclaration
				FieldBuilder fieldBuilder;

				if (ClassBodyCreator.TryGetFieldBuilder(fieldName, out fieldBuilder))
				{
					// Stfld takes the instance below the value, so for an instance field the
					// target "this" is pushed before the argument; a static field needs only the
					// value.
					if (!fieldBuilder.IsStatic)
						ILGenerator.Emit(OpCodes.Ldarg_0);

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

					ILGenerator.Emit(fieldBuilder.IsStatic ? OpCodes.Stsfld : OpCodes.Stfld, fieldBuilder);
				}
				else
					throw new ArgumentException("The fieldName value of " + fieldName + " does not match any defined fields");
			}
			else
				throw new ArgumentException(String.Format("The {0} was out of bounds for the length of parameters provided", parameterNumber));

			return this;
		}

		/// <summary>
		/// The returned creator writes into this ILGenerator and is given this instance to hand
		/// back once it finishes.
		/// </summary>
		public override INewObjectCreator<IOpEmitter<IMethodBodyCreator>> CreateNewObject(Type methodDeclarer)
		{
			if (methodDeclarer == null)
			{
				throw new ArgumentNullException(nameof(methodDeclarer));
			}

			return new NewObjectCreator<IOpEmitter<IMethodBodyCreator>>(methodDeclarer, ILGenerator, this, ClassBodyCreator, this);
		}

		/// <summary>
		/// Pushes nothing itself: the value, and for an instance field the target beneath it, must
		/// already be on the stack from earlier calls. The value is boxed when its type differs
		/// from the field type.
		/// </summary>
		public override IMethodBodyCreator StoreValueInField(Type valueType, string fieldName)
		{
			if (valueType == null)
			{
				throw new ArgumentNullException(nameof(valueType));
			}

			InputValidation.ThrowIfInvalidFieldName(fieldName, nameof(fieldName));

			// ReSharper disable once InlineOutVariableDeclaration
			FieldBuilder fieldBuilder;

			if (ClassBodyCreator.TryGetFieldBuilder(fieldName, out fieldBuilder))
			{
				if (valueType != fieldBuilder.FieldType)
				{
					ILGenerator.Emit(OpCodes.Box, valueType);
				}

				ILGenerator.Emit(fieldBuilder.IsStatic ? OpCodes.Stsfld : OpCodes.Stfld, fieldBuilder);
			}
			else
				throw new ArgumentException("The fieldName value of " + fieldName + " does not match any defined fields");

			return this;
		}

		/// <summary>
		/// Consumes a value already on the stack, boxing it when valueType differs from the local's
		/// type, and stores it in the named local; an unknown local throws ArgumentException.
		/// </summary>
		public override IMethodBodyCreator StoreValueInLocal(Type valueType, string localName)
		{
			if (valueType == null)
			{
				throw new ArgumentNullException(nameof(valueType));
			}

			InputValidation.ThrowIfInvalidLocalName(localName, nameof(localName));

			// ReSharper disable once InlineOutVariableDeclaration
			ILocalValue localValue;

			if (TryGetLocal(localName, out localValue))
			{
				if (valueType != localValue.LocalType)
				{
					ILGenerator.Emit(OpCodes.Box, valueType);
				}

				// Local slots 0 to 3 use the short Stloc forms; higher slots use Stloc_S with the
				// byte slot number.
				switch (localValue.LocalNumber)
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
						ILGenerator.Emit(OpCodes.Stloc_S, localValue.LocalNumber);
						break;
				}
			}
			else
				throw new ArgumentException("The localName value of " + localName + " does not match any defined locals");

			return this;
		}

		/// <summary>
		/// Always stores with Starg_S and the resolved slot, so for an instance method the first
		/// declared parameter is written as slot 1.
		/// </summary>
		public override IMethodBodyCreator StoreValueInParameter(Type valueType, string parameterName)
		{
			if (valueType == null)
			{
				throw new ArgumentNullException(nameof(valueType));
			}

			InputValidation.ThrowIfInvalidParameterName(parameterName, nameof(parameterName));

			// ReSharper disable once InlineOutVariableDeclaration
			byte parameterNumber;

			if (MethodCreator.TryGetParameterNumber(parameterName, out parameterNumber))
			{
				IMethodParameter methodParameter;

				if (MethodCreator.TryGetParameter(parameterName, out methodParameter))
				{
					if (valueType != methodParameter.ParameterType)
					{
						ILGenerator.Emit(OpCodes.Box, valueType);
					}
				}

				ILGenerator.Emit(OpCodes.Starg_S, parameterNumber);
			}
			else
				throw new ArgumentException(String.Format("The {0} was out of bounds for the length of parameters provided", parameterNumber));

			return this;
		}

		/// <summary>
		/// Only the names are checked here; the field and method are resolved by the returned
		/// LocalObjectMethodCaller.
		/// </summary>
		public override ILocalObjectMethodCaller<IOpEmitter<IMethodBodyCreator>> CallMethodOnField(string fieldName, string methodName)
		{
			InputValidation.ThrowIfInvalidFieldName(fieldName, nameof(fieldName));
			InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));

			return new LocalObjectMethodCaller<IOpEmitter<IMethodBodyCreator>>(fieldName, methodName, LocalObjectMethodCallerType.Field, ILGenerator, this, ClassBodyCreator, this);
		}

		/// <summary>
		/// As for fields, the parameter and method are resolved by the returned
		/// LocalObjectMethodCaller, here in parameter mode.
		/// </summary>
		public override ILocalObjectMethodCaller<IOpEmitter<IMethodBodyCreator>> CallMethodOnParameter(string parameterName, string methodName)
		{
			InputValidation.ThrowIfInvalidParameterName(parameterName, nameof(parameterName));
			InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));

			return new LocalObjectMethodCaller<IOpEmitter<IMethodBodyCreator>>(parameterName, methodName, LocalObjectMethodCallerType.Parameter, ILGenerator, this, ClassBodyCreator, this);
		}

		public override ILocalObjectMethodCaller<IOpEmitter<IMethodBodyCreator>> CallMethodOnLocal(string localName, string methodName)
		{
			InputValidation.ThrowIfInvalidLocalName(localName, nameof(localName));
			InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));

			throw new NotSupportedException("This is not supported at the moment");
		}

		/// <summary>
		/// methodDeclarer is not checked for null here; MethodCaller treats a null declarer as a
		/// method of the class being built.
		/// </summary>
		public override IMethodCaller<IOpEmitter<IMethodBodyCreator>> CallMethod(Type methodDeclarer, string methodName)
		{
			InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));

			return new MethodCaller<IOpEmitter<IMethodBodyCreator>>(methodDeclarer, methodName, ILGenerator, this, ClassBodyCreator, this);
		}

		public override IStaticMethodCaller<IOpEmitter<IMethodBodyCreator>> CallStaticMethod(Type methodDeclarer, string methodName)
		{
			if (methodDeclarer == null)
			{
				throw new ArgumentNullException(nameof(methodDeclarer));
			}

			InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));

			return new StaticMethodCaller<IOpEmitter<IMethodBodyCreator>>(methodDeclarer, methodName, ILGenerator, this, ClassBodyCreator, this);
		}

		/// <summary>
		/// Passing ".ctor" as the name sends MethodCaller.Produce down its constructor branch,
		/// which finds the constructor by parameter types and emits Call on it.
		/// </summary>
		public override IMethodCaller<IOpEmitter<IMethodBodyCreator>> CallConstructor(Type methodDeclarer)
		{
			if (methodDeclarer == null)
			{
				throw new ArgumentNullException(nameof(methodDeclarer));
			}

			return new MethodCaller<IOpEmitter<IMethodBodyCreator>>(methodDeclarer, ConstructorName, ILGenerator, this, ClassBodyCreator, this);
		}

		/// <summary>
		/// A null declarer makes MethodCaller look the name up among the class's own method
		/// builders first, then on the inherited type if there is one.
		/// </summary>
		public override IMethodCaller<IOpEmitter<IMethodBodyCreator>> CallClassMethod(string methodName)
		{
			InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));

			return new MethodCaller<IOpEmitter<IMethodBodyCreator>>(null, methodName, ILGenerator, this, ClassBodyCreator, this);
		}

		/// <summary>
		/// Copies an argument into a local with Ldarg followed by Stloc; no type check or boxing is
		/// done between them.
		/// </summary>
		public override IMethodBodyCreator StoreParameterInLocal(string parameterName, string localName)
		{
			InputValidation.ThrowIfInvalidParameterName(parameterName, nameof(parameterName));
			InputValidation.ThrowIfInvalidLocalName(localName, nameof(localName));

			// ReSharper disable once InlineOutVariableDeclaration
			byte parameterNumber;

			if (MethodCreator.TryGetParameterNumber(parameterName, out parameterNumber))
			{
				// ReSharper disable once InlineOutVariableDeclaration
				byte localNumber;

				if (TryGetLocalNumber(localName, out localNumber))
				{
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
				}
				else
					throw new ArgumentException("The localName value of " + localName + " does not match any defined locals");
			}
			else
				throw new ArgumentException(String.Format("The {0} was not found", parameterNumber));

			return this;
		}

		/// <summary>
		/// Leaves the argument on the stack, boxed to its declared type when parameterType differs,
		/// for a later call or store to consume; no Ret is emitted.
		/// </summary>
		public override IMethodBodyCreator StoreParameterOnStackAndBox(Type parameterType, string parameterName)
		{
			if (parameterType == null)
			{
				throw new ArgumentNullException(nameof(parameterType));
			}

			InputValidation.ThrowIfInvalidParameterName(parameterName, nameof(parameterName));

			// ReSharper disable once InlineOutVariableDeclaration
			byte parameterNumber;

			if (MethodCreator.TryGetParameterNumber(parameterName, out parameterNumber))
			{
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
				
				// ReSharper disable once InlineOutVariableDeclaration
				IMethodParameter methodParameter;

				if (MethodCreator.TryGetParameter(parameterName, out methodParameter))
				{
					if (parameterType != methodParameter.ParameterType)
					{
						ILGenerator.Emit(OpCodes.Box, methodParameter.ParameterType);
					}
				}
			}
			else
				throw new ArgumentException(String.Format("The {0} was out of bounds for the length of parameters provided", parameterNumber));

			return this;
		}
	}
}
