/*
 * Method body emitter whose operations chain as IMethodBodyCreator, adding a step that returns a
 * field.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IMethodBodyCreator : IOpEmitter<IMethodBodyCreator>
    {
        IMethodBodyCreator ReturnField(string fieldName);
    }

}
