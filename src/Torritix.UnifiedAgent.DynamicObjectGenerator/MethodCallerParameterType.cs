/*
 * Sources an emitted call's argument can be taken from.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public enum MethodCallerParameterType
    {
        Parameter,
        Field,
        Local,
        ObjectType,
        Stack
    }
}
