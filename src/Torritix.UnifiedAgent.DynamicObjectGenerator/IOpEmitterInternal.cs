/*
 * Gives emitter code the settable ILGenerator, the owning class builder and the declared locals,
 * with lookup of a local or its byte index by name.
 */
using System.Collections.Generic;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IOpEmitterInternal<T> : IOpEmitter<T>
    {
        ILGenerator ILGenerator { get; set; }
        IClassBodyCreatorInternal ClassBodyCreator { get; }
        List<ILocalValue> LocalList { get; }
        bool TryGetLocalNumber(string localName, out byte localNumber);
        bool TryGetLocal(string localName, out ILocalValue localValue);
    }
}
