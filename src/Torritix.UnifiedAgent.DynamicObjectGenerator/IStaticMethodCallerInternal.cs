/*
 * Exposes the state a call builder gathers: the declaring type and method name, BindingFlags,
 * argument and optional-parameter lists, result target and throwaway flag. It also exposes the
 * ILGenerator and the method, constructor and class builders around it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IStaticMethodCallerInternal<TRtType> : IStaticMethodCaller<TRtType> where TRtType : class
    {
        string MethodName { get;  }
        List<Type> OptionParameters { get;  }
        ILGenerator IlGenerator { get;  }
        TRtType ReturnObject { get;  }
        BindingFlags BindingFlags { get; set;  }
        Type MethodDeclarer { get;  }
        bool ThrowawayReturn { get; set; }
        IMethodBodyCreatorInternal MethodBodyCreator { get;  }
        IConstructorBodyCreatorInternal ConstructorBodyCreator { get;  }
        IClassBodyCreatorInternal ClassBodyCreator { get;  }
        List<IMethodCallerParameters> MethodParameters { get; }        
        IMethodCallerReturn MethodCallerReturn { get; set; }
        string CreateExceptionMessage();
        /// <summary>
        /// Emission is split into argument output, result output and output of the class method's
        /// this pointer.
        /// </summary>
        void OutputMethodParameters();

        void OutputMethodReturn();

        void OutputClassMethodReturnThisPointer();
    }
}
