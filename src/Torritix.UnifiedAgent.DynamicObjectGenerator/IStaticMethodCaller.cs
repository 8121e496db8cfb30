/*
 * Configures one emitted call in chained steps. Arguments come from a parameter, field, local,
 * object or the evaluation stack. Binding is chosen as public or non-public and as static or
 * instance. The result is stored or thrown away. Produce returns a TRtType, which must be a
 * reference type.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IStaticMethodCaller<TRtType> : IProduceObject<TRtType> where TRtType : class
    {
        /// <summary>
        /// Each argument source has a generic overload that takes its type from TParameterType and
        /// one that takes a Type.
        /// </summary>
        IStaticMethodCaller<TRtType> AddMethodParameterFromParameter<TParameterType>(string parameterName);

        IStaticMethodCaller<TRtType> AddMethodParameterFromParameter(System.Type parameterType, string parameterName);

        IStaticMethodCaller<TRtType> AddMethodParameterFromField<TParameterType>(string fieldName);

        IStaticMethodCaller<TRtType> AddMethodParameterFromField(System.Type parameterType, string fieldName);

        IStaticMethodCaller<TRtType> AddMethodParameterFromLocal<TParameterType>(string localName);

        IStaticMethodCaller<TRtType> AddMethodParameterFromLocal(System.Type parameterType, string localName);

        IStaticMethodCaller<TRtType> AddMethodParameterFromObject<TParameterType>(object parameterObject);

        IStaticMethodCaller<TRtType> AddMethodParameterFromObject(System.Type parameterType, object parameterObject);

        /// <summary>
        /// Takes only a type and no source value.
        /// </summary>
        IStaticMethodCaller<TRtType> AddOptionalMethodParameter<TParameterType>();

        /// <summary>
        /// Takes only a type, matching the Stack kind in MethodCallerParameterType.
        /// </summary>
        IStaticMethodCaller<TRtType> AddMethodParameterFromStack<TParameterType>();

        IStaticMethodCaller<TRtType> NonPublicMethod();

        IStaticMethodCaller<TRtType> PublicMethod();

        IStaticMethodCaller<TRtType> InstanceMethod();

        IStaticMethodCaller<TRtType> StaticMethod();

        /// <summary>
        /// Each result target names the value type and the parameter, field or local that receives
        /// it.
        /// </summary>
        IStaticMethodCaller<TRtType> StoreResultInParameter(System.Type valueType, string parameterName);

        IStaticMethodCaller<TRtType> StoreResultInField(System.Type valueType, string fieldName);

        IStaticMethodCaller<TRtType> StoreResultInLocal(System.Type valueType, string localName);

        /// <summary>
        /// The alternative to the three store calls above.
        /// </summary>
        IStaticMethodCaller<TRtType> ThrowAwayResults();        

    }
}
