/*
 * Fluent IL emitting surface for body builders, parameterised by T, the concrete builder type.
 * Most operations return IOpEmitter<T> so calls chain, store operations return T, and
 * ThrowException returns the class body builder. The call and object-creation methods return
 * builders typed on IOpEmitter<T>, so a call is configured on its own builder before emitting
 * resumes.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IOpEmitter<T> : IProduceObject<IClassBodyCreator>
    {
        IOpEmitter<T> ReturnFromMethod();

        IOpEmitter<T> ReturnParameter(System.Type returnType, string parameterName);

        /// <summary>
        /// Returns T rather than IOpEmitter&lt;T&gt;, so the concrete builder's own members become
        /// available again, such as ReturnField on a method body.
        /// </summary>
        T StoreParameterInField(string parameterName, string fieldName);

        IOpEmitter<T> LoadFieldAndBoxToType(System.Type parameterType, string fieldName);

        IOpEmitter<T> LoadLocalAndBoxToType(System.Type parameterType, string localName);

        IOpEmitter<T> LoadField(object value);

        /// <summary>
        /// Each call variant picks its target differently: a declaring type and name, a constructor
        /// of a type, or a method of the class being built by name.
        /// </summary>
        IMethodCaller<IOpEmitter<T>> CallMethod(System.Type methodDeclarer, string methodName);

        IStaticMethodCaller<IOpEmitter<T>> CallStaticMethod(System.Type methodDeclarer, string methodName);

        IMethodCaller<IOpEmitter<T>> CallConstructor(System.Type methodDeclarer);

        IMethodCaller<IOpEmitter<T>> CallClassMethod(string methodName);

        IOpEmitter<T> CreateLocal<TType>(string localName);

        T StoreParameterInLocal(string parameterName, string localName);

        T StoreParameterOnStackAndBox(System.Type parameterType, string parameterName);

        /// <summary>
        /// Returns the class body builder rather than the emitter, so chaining continues on the
        /// class and not on this body.
        /// </summary>
        IClassBodyCreator ThrowException();

        INewObjectCreator<IOpEmitter<T>> CreateNewObject(System.Type methodDeclarer);

        T StoreValueInField(System.Type valueType, string fieldName);

        T StoreValueInLocal(System.Type valueType, string localName);

        T StoreValueInParameter(System.Type valueType, string parameterName);

        /// <summary>
        /// These three return a local-object caller whose target is a field, a parameter or a
        /// local, each found by name.
        /// </summary>
        ILocalObjectMethodCaller<IOpEmitter<T>> CallMethodOnField(string fieldName, string methodName);

        ILocalObjectMethodCaller<IOpEmitter<T>> CallMethodOnParameter(string parameterName, string methodName);

        ILocalObjectMethodCaller<IOpEmitter<T>> CallMethodOnLocal(string localName, string methodName);
        
    }
}
