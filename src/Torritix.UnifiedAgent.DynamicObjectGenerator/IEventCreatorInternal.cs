/*
 * Gives generator code an event builder's owning class, type, name and settable method attributes.
 */
using System;
using System.Reflection;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IEventCreatorInternal : IEventCreator
    {
        IClassBodyCreatorInternal ClassBodyCreator { get; }
        Type EventType { get; }
        string EventName { get; }
        MethodAttributes MethodAttributes { get; set; }
    }
}
