/*
 * Holds the test helpers and the plain types that generated classes inherit from, implement or
 * call.
 */
using System;
using System.Reflection;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator.Tests
{
    /// <summary>Starts each test's class in an in-memory assembly of its own, and invokes what it generates.</summary>
    internal static class Build
    {
        /// <summary>
        /// Each call builds a separate in-memory assembly named after the class.
        /// </summary>
        public static IClassCreator Class(string name)
        {
            return AssemblyCreator.CreateAssemblyCreator(name + "Assembly").CreateClass(name).PublicClass();
        }

        /// <summary>
        /// GetMethod by name alone finds only public methods and needs the name to be unique;
        /// Invoke wraps any thrown exception in TargetInvocationException.
        /// </summary>
        public static object Call(object instance, string methodName, params object[] arguments)
        {
            return instance.GetType().GetMethod(methodName).Invoke(instance, arguments);
        }
    }

    public class BaseOfGenerated
    {
        public bool BaseConstructorRan;

        public BaseOfGenerated()
        {
            BaseConstructorRan = true;
        }

        public string Inherited()
        {
            return "from base";
        }
    }

    public class Adder
    {
        public int Offset;

        /// <summary>
        /// With Offset 1000 and arguments 1, 20, 2 this returns 1023.
        /// </summary>
        public int Add(int a, int b, int c)
        {
            return Offset + a + b + c;
        }

        /// <summary>
        /// Ignores owner and returns what call produces.
        /// </summary>
        public static T Run<T>(object owner, Func<T> call)
        {
            return call();
        }
    }

    public interface INamed
    {
        string Name();
    }

    [AttributeUsage(AttributeTargets.All)]
    public class NoteAttribute : Attribute
    {
        public NoteAttribute()
        {
        }

        public NoteAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        public int Level { get; set; }
    }
}
