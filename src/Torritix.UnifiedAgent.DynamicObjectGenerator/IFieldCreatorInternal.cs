/*
 * Exposes a field builder's owning class, fixed type and name, along with the settable field
 * attributes and the list of custom attribute builders.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IFieldCreatorInternal : IFieldCreator
    {
        IClassBodyCreatorInternal ClassBodyCreator { get; }
        Type FieldType { get; }
        string FieldName { get; }
        FieldAttributes FieldAttributes { get; set; }
        List<CustomAttributeBuilder> FieldCustomAttributes { get; }
    }
}
