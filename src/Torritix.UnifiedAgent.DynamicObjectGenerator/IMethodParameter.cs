/*
 * Describes one parameter by the name, type, ParameterAttributes and default value that
 * AddParameter takes, plus a byte-sized number.
 */
using System;
using System.Reflection;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    public interface IMethodParameter
    {
        string ParameterName { get; }
        Type ParameterType { get; }
        ParameterAttributes ParameterAttributes { get; }
        object DefaultValue { get; }
        byte ParameterNumber { get; }
    }
}
