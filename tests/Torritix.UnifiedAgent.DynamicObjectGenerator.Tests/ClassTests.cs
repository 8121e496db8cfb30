/*
 * Checks class-level options: type attributes, base classes, interface implementation and name
 * validation, by producing types and inspecting or instantiating them.
 */
using System;
using System.Reflection;
using Xunit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator.Tests
{
    public class ClassTests
    {
        [Fact]
        public void InMemoryClassHasItsAttributesAndInstantiates()
        {
            // The first Produce turns the class creator into a class body; the second returns the
            // Type, which Activator instantiates though no constructor was defined.
            var type = AssemblyCreator.CreateAssemblyCreator("J1").CreateClass("J1.Plain")
                .PublicClass().SealedClass().BeforeFieldInit().Produce().Produce();

            Assert.True(type.IsPublic && type.IsSealed);
            Assert.True(type.Attributes.HasFlag(TypeAttributes.BeforeFieldInit));
            Assert.IsType(type, Activator.CreateInstance(type));
        }

        [Fact]
        public void InheritedClassRunsTheBaseConstructorAndReachesInheritedMethods()
        {
            // InheritsFrom returns a creator whose Produce leads back to the class creator, hence
            // three Produce calls before the body. The constructor calls the base constructor
            // explicitly, and CallClassMethod reaches Inherited on the base.
            var type = Build.Class("Derived").InheritsFrom<BaseOfGenerated>().Produce().Produce()
                .CreateConstructor().PublicConstructor().Produce()
                .CallConstructor(typeof(BaseOfGenerated)).PublicMethod().InstanceMethod().Produce()
                .ReturnFromMethod().Produce()
                .CreateMethod("CallInherited", typeof(string)).PublicMethod().Produce()
                .CallClassMethod("Inherited").PublicMethod().InstanceMethod().Produce()
                .ReturnFromMethod().Produce()
                .Produce();

            var instance = (BaseOfGenerated)Activator.CreateInstance(type);

            Assert.True(instance.BaseConstructorRan);
            Assert.Equal("from base", Build.Call(instance, "CallInherited"));
        }

        [Fact]
        public void InheritingTwiceThrows()
        {
            var classCreator = Build.Class("Twice");
            classCreator.InheritsFrom<BaseOfGenerated>();

            // A class takes one base; a second InheritsFrom is expected to throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => classCreator.InheritsFrom(typeof(object)));
        }

        [Fact]
        public void ImplementedInterfaceMethodReturnsTheEmittedResult()
        {
            // The runtime lets only a virtual method implement an interface method; FinalMethod
            // and NewSlot keep it from being overridden or reusing a base slot.
            var type = Build.Class("Named").ImplementsInterface<INamed>().Produce()
                .CreateMethod("Name", typeof(string)).PublicMethod().VirtualMethod().FinalMethod().NewSlot().HideBySignature().Produce()
                .LoadField("emitted").ReturnFromMethod().Produce()
                .Produce();

            Assert.Equal("emitted", ((INamed)Activator.CreateInstance(type)).Name());
        }

        [Fact]
        public void NamesAreChecked()
        {
            var classBody = Build.Class("Checked").Produce();
            var methodCreator = classBody.CreateMethod("Method");
            var methodBody = classBody.CreateMethod("Body").Produce();
            Action<string>[] namers =
            {
                name => AssemblyCreator.CreateAssemblyCreator("CheckedNames").CreateClass(name),
                name => classBody.CreateMethod(name),
                name => classBody.CreateField(typeof(int), name),
                name => methodCreator.AddParameter<int>(name),
                name => methodBody.CreateLocal<int>(name),
                name => classBody.CreateEvent(typeof(Action), name),
            };

            foreach (var namer in namers)
            {
                // Assert.Throws matches the exact type, so whitespace-only names must raise
                // ArgumentNullException and names starting with a digit the base
                // ArgumentException.
                Assert.Throws<ArgumentNullException>(() => namer(" "));
                Assert.Throws<ArgumentException>(() => namer("9name"));
            }
        }
    }
}
