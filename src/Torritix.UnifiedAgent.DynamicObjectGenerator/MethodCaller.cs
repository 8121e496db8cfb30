/*
 * Emits a call instruction for a constructor, for a method of the class being built, or for a
 * method on a given declaring type, adding the first two cases to StaticMethodCaller. Produce
 * picks the branch from the method name and whether a declarer was given. It wraps the Call in the
 * inherited output helpers and hands back the object it was given, so the surrounding builder's
 * chain resumes. When no target matches, it throws MissingMethodException.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
	public class MethodCaller<TRtType> : StaticMethodCaller<TRtType>, IMethodCallerInternal<TRtType>
		where TRtType : class
	{
		public MethodCaller(Type methodDeclarer, string methodName, ILGenerator ilGenerator, TRtType returnObject, IClassBodyCreatorInternal classBodyCreator, IConstructorBodyCreatorInternal constructorBodyCreator)
			: base(methodDeclarer, methodName, ilGenerator, returnObject, classBodyCreator, constructorBodyCreator)
		{
		}

		public MethodCaller(Type methodDeclarer, string methodName, ILGenerator ilGenerator, TRtType returnObject, IClassBodyCreatorInternal classBodyCreator, IMethodBodyCreatorInternal methodBodyCreatorInternal)
			: base(methodDeclarer, methodName, ilGenerator, returnObject, classBodyCreator, methodBodyCreatorInternal)
		{
		}

		/// <summary>
		/// ".ctor" is checked first, so a constructor call with a declarer never reaches the
		/// declarer-based branch.
		/// </summary>
		public override TRtType Produce()
		{
			// ReSharper disable once StringLiteralTypo
			if (MethodName == ".ctor")
			{
				OutputClassMethodReturnThisPointer();
				OutputMethodParameters();

				// The constructor is found by the exact parameter types listed for the call; if
				// none matches, control falls to the MissingMethodException at the end.
				ConstructorInfo constructorInfo =
					MethodDeclarer.GetConstructor(BindingFlags, null, MethodParameters.Select(x => x.ParameterType).ToArray(), null);

				if (constructorInfo != null)
				{
					// Call on a constructor runs it against an object reference that must already
					// be on the stack rather than allocating a new object.
					IlGenerator.Emit(OpCodes.Call, constructorInfo);
					OutputMethodReturn();
					return ReturnObject;
				}
			}
			else if (MethodDeclarer == null)
			{
				OutputClassMethodReturnThisPointer();
				// ReSharper disable once InlineOutVariableDeclaration
				MethodBuilder methodBuilder;

				// The class's own method builders are searched before the inherited type, so a
				// method defined here wins over a base method with the same name.
				if (ClassBodyCreator.TryGetMethodBuilder(MethodName, out methodBuilder))
				{
					// For an instance target "this" is pushed before the arguments, because the
					// call takes its target beneath them.
					if (!methodBuilder.IsStatic)
					{
						IlGenerator.Emit(OpCodes.Ldarg_0);
					}
					OutputMethodParameters();
					IlGenerator.Emit(OpCodes.Call, methodBuilder);
					OutputMethodReturn();
					return ReturnObject;
				}
				else if (ClassBodyCreator.ClassCreator.DoesInherit())
				{
					// The base lookup matches on name, binding flags, the standard calling
					// convention and the exact argument types.
					MethodInfo methodInfo =
						ClassBodyCreator.ClassCreator.InheritsFromClass.InheritType.GetMethod(MethodName, BindingFlags,
							null, CallingConventions.Standard, MethodParameters.Select(x => x.ParameterType).ToArray(),
							null);

					if (methodInfo != null)
					{
						if (!methodInfo.IsStatic)
						{
							IlGenerator.Emit(OpCodes.Ldarg_0);
						}

						OutputMethodParameters();
						IlGenerator.Emit(OpCodes.Call, methodInfo);
						OutputMethodReturn();
						return ReturnObject;
					}

					throw new MissingMethodException(CreateExceptionMessage());
				}
				else
					throw new MissingMethodException(CreateExceptionMessage());
			}
			else
			{
				// Methods named on a declaring type are handled by StaticMethodCaller.
				return base.Produce();
			}

			throw new MissingMethodException(CreateExceptionMessage());
		}
	}
}
