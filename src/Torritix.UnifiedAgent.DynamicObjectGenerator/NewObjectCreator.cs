/*
 * Emits a newobj instruction for a constructor of a given type, reusing the method-call setup of
 * its base class under the reserved name ".ctor". That setup loads the receiver when needed, loads
 * the arguments, and then stores or discards the new object. The constructor is matched by exact
 * parameter types under the current binding flags. A failed match raises MissingMethodException.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public class NewObjectCreator<TRtType> : MethodCaller<TRtType>, INewObjectCreatorInternal<TRtType>
        where TRtType : class
    {
        public NewObjectCreator(Type methodDeclarer, ILGenerator ilGenerator, TRtType returnObject, IClassBodyCreatorInternal classBodyCreator, IConstructorBodyCreatorInternal constructorBodyCreator) :
            base(methodDeclarer, ".ctor", ilGenerator, returnObject, classBodyCreator, constructorBodyCreator)
        {
        }
        public NewObjectCreator(Type methodDeclarer, ILGenerator ilGenerator, TRtType returnObject, IClassBodyCreatorInternal classBodyCreator, IMethodBodyCreatorInternal methodBodyCreator) :
            base(methodDeclarer, ".ctor", ilGenerator, returnObject, classBodyCreator, methodBodyCreator)
        {
        }

        public override TRtType Produce()
        {
            OutputClassMethodReturnThisPointer();

            OutputMethodParameters();

            // The constructor is chosen only from the declared argument types in the order they
            // were added, so a constructor taking (string, int) needs a string argument added
            // before an int one.
            var constructor = MethodDeclarer.GetConstructor(BindingFlags, null, MethodParameters.Select(x => x.ParameterType).ToArray(), null);
            if (constructor != null)
            {
                IlGenerator.Emit(OpCodes.Newobj, constructor);
                OutputMethodReturn();
                return ReturnObject;
            }
            throw new MissingMethodException(CreateExceptionMessage());
        }
    }
}
