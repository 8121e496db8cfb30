/*
 * Describes a declared local by its name, its type and a byte-sized index.
 */
namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface ILocalValue
    {
        string LocalName { get; }
        System.Type LocalType { get; }
        byte LocalNumber { get; }
    }
}
