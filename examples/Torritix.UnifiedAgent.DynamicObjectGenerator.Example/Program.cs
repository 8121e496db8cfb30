/*
 * Uses a fluent builder to emit a class in memory with a private string field, a constructor that
 * stores its argument, and two string-returning methods, then creates an instance by reflection
 * and calls both methods. Each Produce() closes the current builder level, and the last one yields
 * the generated Type.
 */
using System;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator.Example
{
    /// <summary>
    /// Builds a Greeter class in memory, instantiates it and prints what its methods return.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Greet adds the greeting parameter and then the name field as the arguments to
            // string.Concat, in that order.
            var greeterType = AssemblyCreator.CreateAssemblyCreator("ExampleAssembly")
                .CreateClass("Example.Greeter").PublicClass().Produce()
                .CreateField(typeof(string), "name").PrivateField().Produce()
                .CreateConstructor().PublicConstructor().AddParameter<string>("name").Produce()
                    .StoreParameterInField("name", "name")
                    .ReturnFromMethod().Produce()
                .CreateMethod("GetName", typeof(string)).PublicMethod().Produce()
                    .ReturnField("name").Produce()
                .CreateMethod("Greet", typeof(string)).PublicMethod().AddParameter<string>("greeting").Produce()
                    .CallStaticMethod(typeof(string), "Concat").StaticMethod().PublicMethod()
                    .AddMethodParameterFromParameter<string>("greeting").AddMethodParameterFromField<string>("name").Produce()
                    .ReturnFromMethod().Produce()
                .Produce();

            // The constructor emitted above takes one string, so "World" becomes the stored name.
            var greeter = Activator.CreateInstance(greeterType, "World");
            // GetName has no parameters, so null is passed as its argument array.
            Console.WriteLine("GetName() returns " + greeterType.GetMethod("GetName").Invoke(greeter, null));
            Console.WriteLine("Greet(\"Hello, \") returns " + greeterType.GetMethod("Greet").Invoke(greeter, new object[] { "Hello, " }));
        }
    }
}
