/*
 * Checks generated bodies that call other methods: static methods taking arguments from
 * parameters, fields, constants, locals and the stack; instance methods on fields, parameters and
 * locals; a call routed through a helper method; and assemblies saved to disk and reloaded.
 * Results are stored into locals, parameters or fields, discarded, or returned, and each case is
 * verified by invoking the generated type through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator.Tests
{
    public class CallTests
    {
        [Fact]
        public void SavedAssembliesLoadFromTheirFiles()
        {
            // A fresh directory under the temp path, named by a GUID in N format, keeps saved
            // files from separate runs apart.
            var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            var plain = AssemblyCreator.CreateAndSaveAssemblyCreator("Saved", "Saved.dll", directory);
            var withSymbols = AssemblyCreator.CreateAndSaveWithSymbolsAssemblyCreator("SavedWithSymbols", "SavedWithSymbols.dll", directory);

            // Both creators get the same Saved.Greeter, whose Greet loads hello into a local and
            // returns it.
            foreach (var assemblyCreator in new[] { plain, withSymbols })
            {
                assemblyCreator.CreateClass("Saved.Greeter").PublicClass().Produce()
                    .CreateMethod("Greet", typeof(string)).PublicMethod().Produce()
                    .CreateLocal<string>("greeting").LoadField("hello").StoreValueInLocal(typeof(string), "greeting")
                    .LoadLocalAndBoxToType(typeof(string), "greeting").ReturnFromMethod().Produce()
                    .Produce();
            }
            plain.Save();
            // The symbols creator is saved under its module file name; the next assertion expects
            // a .mdb symbol file beside it.
            withSymbols.Save("SavedWithSymbols.dll");

            Assert.True(File.Exists(Path.Combine(directory, "SavedWithSymbols.dll.mdb")));
            foreach (var file in new[] { "Saved.dll", "SavedWithSymbols.dll" })
            {
                var assembly = Assembly.LoadFrom(Path.Combine(directory, file));
                // IsDynamic false shows the type comes from the file on disk, not from the builder
                // in memory.
                Assert.False(assembly.IsDynamic);
                var type = assembly.GetType("Saved.Greeter");
                Assert.Equal("hello", Build.Call(Activator.CreateInstance(type), "Greet"));
            }
        }

        [Fact]
        public void StaticCallsTakeArgumentsFromEverywhereAndStoreTheirResults()
        {
            // Traced with constructor argument F and Compute argument x: the constructor sets
            // field to FF; local becomes x + FF + - = xFF-; the pushed ! joined with local gives
            // !xFF-, stored back in text; IsNullOrEmpty runs and its result is dropped; field
            // becomes text twice, !xFF-!xFF-, which Compute returns.
            var type = Build.Class("StaticCalls").Produce()
                .CreateField(typeof(string), "field").PublicField().Produce()
                .CreateConstructor().PublicConstructor().AddParameter<string>("text").Produce()
                .CallStaticMethod(typeof(string), "Concat").StaticMethod().PublicMethod()
                .AddMethodParameterFromParameter<string>("text").AddMethodParameterFromParameter<string>("text")
                .StoreResultInParameter(typeof(string), "text").Produce()
                .StoreParameterInField("text", "field")
                .ReturnFromMethod().Produce()
                .CreateMethod("Compute", typeof(string)).PublicMethod().AddParameter<string>("text").Produce()
                .CreateLocal<string>("local")
                .CallStaticMethod(typeof(string), "Concat").StaticMethod().PublicMethod()
                .AddMethodParameterFromParameter<string>("text").AddMethodParameterFromField<string>("field").AddMethodParameterFromObject<string>("-")
                .StoreResultInLocal(typeof(string), "local").Produce()
                .LoadField("!")
                .CallStaticMethod(typeof(string), "Concat").StaticMethod().PublicMethod()
                .AddMethodParameterFromStack<string>().AddMethodParameterFromLocal<string>("local")
                .StoreResultInParameter(typeof(string), "text").Produce()
                .CallStaticMethod(typeof(string), "IsNullOrEmpty").StaticMethod().PublicMethod()
                .AddMethodParameterFromParameter<string>("text").ThrowAwayResults().Produce()
                .CallStaticMethod(typeof(string), "Concat").StaticMethod().PublicMethod()
                .AddMethodParameterFromParameter<string>("text").AddMethodParameterFromParameter<string>("text")
                .StoreResultInField(typeof(string), "field").Produce()
                .LoadFieldAndBoxToType(typeof(string), "field").ReturnFromMethod().Produce()
                .Produce();

            Assert.Equal("!xFF-!xFF-", Build.Call(Activator.CreateInstance(type, "F"), "Compute", "x"));
            // Building a call to a static method string does not have is expected to throw
            // MissingMethodException before any type is produced.
            var methodBody = Build.Class("UnknownStatic").Produce().CreateMethod("Method").Produce();
            Assert.Throws<MissingMethodException>(() => methodBody.CallStaticMethod(typeof(string), "NoSuchMethod").StaticMethod().PublicMethod().Produce());
        }

        [Fact]
        public void ObjectReturnedFromAnIntParameterIsBoxed()
        {
            // An int parameter returned from a method declared to return object must be boxed;
            // Invoke then hands back a boxed 7 equal to 7.
            var type = Build.Class("Boxing").Produce()
                .CreateMethod("Echo", typeof(object)).PublicMethod().AddParameter<int>("value").Produce()
                .ReturnParameter(typeof(object), "value").Produce()
                .Produce();

            Assert.Equal(7, Build.Call(Activator.CreateInstance(type), "Echo", 7));
        }

        /// <summary>
        /// Calls run on a field, a parameter and a local, and the field calls use
        /// CheckForNullBeforeCall. While items is still null, Add does nothing, Contains returns
        /// false, Describe returns null and StoreDescription leaves upper at AB, which the
        /// constructor set from ab.
        /// </summary>
        [Fact]
        public void CallsRunOnTheObjectOfAFieldOrAParameter()
        {
            var classBody = Build.Class("LocalObjects").Produce()
                .CreateField(typeof(List<string>), "items").PublicField().Produce()
                .CreateField(typeof(string), "upper").PublicField().Produce()
                .CreateConstructor().PublicConstructor().AddParameter<string>("text").Produce()
                .CallMethodOnParameter("text", "ToUpper").PublicMethod().InstanceMethod().StoreResultInField(typeof(string), "upper").Produce()
                .ReturnFromMethod().Produce()
                .CreateMethod("Add").PublicMethod().AddParameter<string>("item").Produce()
                .CallMethodOnField("items", "Add").CheckForNullBeforeCall()
                .AddMethodParameterFromParameter<string>("item").PublicMethod().InstanceMethod().Produce()
                .ReturnFromMethod().Produce()
                .CreateMethod("Up", typeof(string)).PublicMethod().AddParameter<string>("text").Produce()
                .CallMethodOnParameter("text", "ToUpper").PublicMethod().InstanceMethod().Produce()
                .ReturnFromMethod().Produce()
                .CreateMethod("Contains", typeof(bool)).PublicMethod().AddParameter<string>("item").Produce()
                .CallMethodOnField("items", "Contains").CheckForNullBeforeCall()
                .AddMethodParameterFromParameter<string>("item").PublicMethod().InstanceMethod().Produce()
                .ReturnFromMethod().Produce()
                .CreateMethod("Describe", typeof(string)).PublicMethod().Produce()
                .CallMethodOnField("items", "ToString").CheckForNullBeforeCall().PublicMethod().InstanceMethod().Produce()
                .ReturnFromMethod().Produce()
                .CreateMethod("StoreDescription").PublicMethod().Produce()
                .CallMethodOnField("items", "ToString").CheckForNullBeforeCall().PublicMethod().InstanceMethod()
                .StoreResultInField(typeof(string), "upper").Produce()
                .ReturnFromMethod().Produce();
            // LocalUp is built by constructing LocalObjectMethodCaller directly; the cast to
            // MethodBodyCreator exposes the ILGenerator and ClassBodyCreator its constructor
            // takes.
            var onLocal = (MethodBodyCreator)classBody.CreateMethod("LocalUp", typeof(string)).PublicMethod().AddParameter<string>("text").Produce()
                .CreateLocal<string>("local").StoreParameterInLocal("text", "local");
            new LocalObjectMethodCaller<IOpEmitter<IMethodBodyCreator>>("local", "ToUpper", LocalObjectMethodCallerType.Local, onLocal.ILGenerator, onLocal, onLocal.ClassBodyCreator, onLocal)
                .PublicMethod().InstanceMethod().Produce().ReturnFromMethod();
            var type = classBody.Produce();
            var instance = Activator.CreateInstance(type, "ab");
            var items = new List<string>();

            // These four calls run while items is null and exercise the null checks.
            Build.Call(instance, "Add", "skipped while the field is null");
            Assert.Equal(false, Build.Call(instance, "Contains", "added"));
            Assert.Null(Build.Call(instance, "Describe"));
            Build.Call(instance, "StoreDescription");
            // Only after the list is assigned do the field calls reach it, so added lands in this
            // same list.
            type.GetField("items").SetValue(instance, items);
            Build.Call(instance, "Add", "added");

            Assert.Equal(new[] { "added" }, items);
            Assert.Equal(true, Build.Call(instance, "Contains", "added"));
            // Describe returns the list's own ToString, so it matches the same call made here.
            Assert.Equal(items.ToString(), Build.Call(instance, "Describe"));
            Assert.Equal("LOCAL", Build.Call(instance, "LocalUp", "local"));
            Assert.Equal("AB", type.GetField("upper").GetValue(instance));
            Assert.Equal("XY", Build.Call(instance, "Up", "xy"));
        }

        /// <summary>
        /// Sum passes a, b and c to Adder.Add on the field named second, with Adder.Run given as
        /// the method the call goes through, stores the int result in a local and returns it boxed.
        /// With offsets 100 on first and 1000 on second, 1, 20 and 2 give 1023; the other field
        /// would give 123.
        /// </summary>
        [Fact]
        public void LambdaCallsRunOnTheNamedFieldWithEveryArgument()
        {
            var methodBody = (MethodBodyCreator)Build.Class("Lambdas").Produce()
                .CreateField(typeof(Adder), "first").PublicField().Produce()
                .CreateField(typeof(Adder), "second").PublicField().Produce()
                .CreateMethod("Sum", typeof(int)).PublicMethod().AddParameter<int>("a").AddParameter<int>("b").AddParameter<int>("c").Produce();
            new LambdaMethodCaller<IOpEmitter<IMethodBodyCreator>>("second", "Add", typeof(Adder).GetMethod("Run"), methodBody.ILGenerator, methodBody, methodBody.ClassBodyCreator, methodBody)
                .AddMethodParameterFromParameter<int>("a").AddMethodParameterFromParameter<int>("b").AddMethodParameterFromParameter<int>("c")
                .PublicMethod().InstanceMethod().Produce()
                .CreateLocal<int>("total").StoreValueInLocal(typeof(int), "total")
                .LoadLocalAndBoxToType(typeof(int), "total").ReturnFromMethod();
            var type = methodBody.Produce().Produce();
            var instance = Activator.CreateInstance(type);
            type.GetField("first").SetValue(instance, new Adder { Offset = 100 });
            type.GetField("second").SetValue(instance, new Adder { Offset = 1000 });

            Assert.Equal(1023, Build.Call(instance, "Sum", 1, 20, 2));
        }
    }
}
