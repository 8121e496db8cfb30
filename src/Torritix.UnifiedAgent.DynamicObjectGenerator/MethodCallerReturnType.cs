/*
 * Places an emitted call's result can be stored in.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public enum MethodCallerReturnType
    {
        Parameter,
        Field,
        Local
    }
}
