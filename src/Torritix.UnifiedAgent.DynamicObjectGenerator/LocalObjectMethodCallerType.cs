/*
 * Kinds of target object a local-object method caller can call on.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public enum LocalObjectMethodCallerType
    {
        Parameter,
        Field,
        Local,
        Lambda
    }
}
