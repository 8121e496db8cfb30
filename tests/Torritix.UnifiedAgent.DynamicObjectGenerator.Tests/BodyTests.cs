/*
 * Builds classes through the fluent field, constructor and method creators, instantiates them and
 * checks by reflection what the emitted bodies did. Each test starts from Build.Class, so each
 * class lives in its own in-memory assembly. In these chains Produce on a creator opens its body,
 * emit calls push and store values, and a later Produce steps back to the class body until the
 * last one yields the Type.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text;
using Xunit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator.Tests
{
    public class BodyTests
    {
        /// <summary>
        /// The public constructor writes name into both the instance field name and the static
        /// field lastName, and routes count through a local before storing it, so both paths are
        /// checked.
        /// </summary>
        [Fact]
        public void ConstructorsStoreTheirValuesInFields()
        {
            // Pushing this first leaves the instance beneath the loaded local, so
            // StoreValueInField can write count; the static constructor's LoadField("static")
            // leaves the text static for shared.
            var type = Build.Class("Constructed").Produce()
                .CreateField(typeof(string), "name").PublicField().Produce()
                .CreateField(typeof(int), "count").PublicField().Produce()
                .CreateField(typeof(string), "shared").PublicField().StaticField().Produce()
                .CreateField(typeof(string), "lastName").PublicField().StaticField().Produce()
                .CreateConstructor().PublicConstructor().HideBySignature()
                .AddParameter<string>("name").AddParameter<int>("count").Produce()
                .StoreParameterInField("name", "name").StoreParameterInField("name", "lastName")
                .CreateLocal<int>("local").StoreParameterInLocal("count", "local")
                .StoreParameterOnStackAndBox(typeof(object), "this")
                .LoadLocalAndBoxToType(typeof(int), "local").StoreValueInField(typeof(int), "count")
                .ReturnFromMethod().Produce()
                .CreateConstructor().StaticConstructor().Produce()
                .LoadField("static").StoreValueInField(typeof(string), "shared")
                .ReturnFromMethod().Produce()
                .CreateConstructor().FamilyConstructor().AddParameter<int>("unused").Produce()
                .ReturnFromMethod().Produce()
                .Produce();

            // Arguments named and 5 select the (string, int) constructor.
            var instance = Activator.CreateInstance(type, "named", 5);

            Assert.Equal("named", type.GetField("name").GetValue(instance));
            Assert.Equal(5, type.GetField("count").GetValue(instance));
            Assert.Equal("static", type.GetField("shared").GetValue(null));
            Assert.Equal("named", type.GetField("lastName").GetValue(null));
            // The protected constructor is not public, so it is found with NonPublic and Instance
            // and its int parameter; IsFamily confirms FamilyConstructor.
            Assert.True(type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(int) }, null).IsFamily);
            // Choosing private and then public access on one constructor is expected to throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Build.Class("PrivateThenPublic").Produce().CreateConstructor().PrivateConstructor().PublicConstructor());
        }

        /// <summary>
        /// Covers storing, returning parameters and fields, static and private methods, and the
        /// errors for a void method returning a value and for a duplicate signature.
        /// </summary>
        [Fact]
        public void MethodsReturnTheirParametersAndFields()
        {
            // Echo's second parameter is Optional and HasDefault with default as its value, which
            // DefaultValue reads back below.
            var classBody = Build.Class("Methods").Produce()
                .CreateField(typeof(string), "field").PublicField().Produce()
                .CreateField(typeof(string), "last").PublicField().StaticField().Produce()
                .CreateMethod("Remember").PublicMethod().AddParameter<string>("text").Produce()
                .StoreParameterInField("text", "last").ReturnFromMethod().Produce()
                .CreateMethod("Echo", typeof(string)).PublicMethod()
                .AddParameter<string>("text").AddParameter<string>("optional", ParameterAttributes.Optional | ParameterAttributes.HasDefault, "default").Produce()
                .ReturnParameter(typeof(string), "optional").Produce()
                .CreateMethod("StaticEcho", typeof(string)).PublicMethod().StaticMethod().AddParameter<string>("text").Produce()
                .ReturnParameter(typeof(string), "text").Produce()
                .CreateMethod("Field", typeof(string)).PrivateMethod().Produce()
                .ReturnField("field").Produce();
            // Kept apart so the open body can take an invalid return and then a valid one.
            var voidBody = classBody.CreateMethod("Void").PublicMethod().Produce();

            // ReturnField on a method declared without a return type is expected to throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => voidBody.ReturnField("field"));
            voidBody.ReturnFromMethod();
            // Another Echo with two string parameters clashes despite its int return type;
            // rejecting it also keeps Echo unique for lookup by name.
            Assert.Throws<DuplicateNameException>(() => classBody.CreateMethod("Echo", typeof(int)).AddParameter<string>("a").AddParameter<string>("b").Produce());
            var type = classBody.Produce();
            var instance = Activator.CreateInstance(type);
            type.GetField("field").SetValue(instance, "stored");

            Assert.Equal("second", Build.Call(instance, "Echo", "first", "second"));
            Build.Call(instance, "Remember", "remembered");
            Assert.Equal("remembered", type.GetField("last").GetValue(null));
            Assert.Equal("default", type.GetMethod("Echo").GetParameters()[1].DefaultValue);
            Assert.Equal("static", type.GetMethod("StaticEcho").Invoke(null, new object[] { "static" }));
            // Build.Call only finds public methods, so the private one is looked up with NonPublic
            // and Instance.
            var field = type.GetMethod("Field", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True(field.IsPrivate);
            Assert.Equal("stored", field.Invoke(instance, null));
            // Invoke returns null for a method with no return type.
            Assert.Null(Build.Call(instance, "Void"));
        }

        /// <summary>
        /// The int parameter is copied into one local, then into a second, and that one is returned
        /// boxed, so 7 comes back unchanged.
        /// </summary>
        [Fact]
        public void ValuesRoundTripThroughLocals()
        {
            var methodBody = Build.Class("Locals").Produce()
                .CreateMethod("RoundTrip", typeof(object)).PublicMethod().AddParameter<int>("value").Produce()
                .CreateLocal<int>("first").StoreParameterInLocal("value", "first")
                .CreateLocal<int>("second")
                .LoadLocalAndBoxToType(typeof(int), "first").StoreValueInLocal(typeof(int), "second");

            // Reusing a local name throws DuplicateNameException even with another type.
            Assert.Throws<DuplicateNameException>(() => methodBody.CreateLocal<string>("first"));
            // Boxing to object lets the int local be returned from a method declared to return
            // object.
            var type = methodBody.LoadLocalAndBoxToType(typeof(object), "second").ReturnFromMethod().Produce().Produce();

            Assert.Equal(7, Build.Call(Activator.CreateInstance(type), "RoundTrip", 7));
        }

        /// <summary>
        /// Upper calls string.ToUpper on its parameter; CallUpper calls Upper on the generated
        /// class, forwarding text, so abc becomes ABC.
        /// </summary>
        [Fact]
        public void InstanceAndClassMethodCallsReturnTheirResults()
        {
            var type = Build.Class("Calls").Produce()
                .CreateMethod("Upper", typeof(string)).PublicMethod().AddParameter<string>("text").Produce()
                .StoreParameterOnStackAndBox(typeof(string), "text")
                .CallMethod(typeof(string), "ToUpper").PublicMethod().InstanceMethod().Produce()
                .ReturnFromMethod().Produce()
                .CreateMethod("CallUpper", typeof(string)).PublicMethod().AddParameter<string>("text").Produce()
                .CallClassMethod("Upper").AddMethodParameterFromParameter<string>("text").Produce()
                .ReturnFromMethod().Produce()
                .Produce();

            Assert.Equal("ABC", Build.Call(Activator.CreateInstance(type), "CallUpper", "abc"));
        }

        /// <summary>
        /// Make builds a StringBuilder from its text, keeps it in a local and returns its ToString;
        /// Fail builds an InvalidOperationException from its message and throws it.
        /// </summary>
        [Fact]
        public void NewObjectsAreMadeAndThrown()
        {
            var type = Build.Class("NewObjects").Produce()
                .CreateMethod("Make", typeof(string)).PublicMethod().AddParameter<string>("text").Produce()
                .CreateLocal<StringBuilder>("builder")
                .CreateNewObject(typeof(StringBuilder)).AddMethodParameterFromParameter<string>("text").PublicMethod().InstanceMethod()
                .StoreResultInLocal(typeof(StringBuilder), "builder").Produce()
                .LoadLocalAndBoxToType(typeof(StringBuilder), "builder")
                .CallMethod(typeof(StringBuilder), "ToString").PublicMethod().InstanceMethod().Produce()
                .ReturnFromMethod().Produce()
                .CreateMethod("Fail").PublicMethod().AddParameter<string>("message").Produce()
                .CreateNewObject(typeof(InvalidOperationException)).AddMethodParameterFromParameter<string>("message").PublicMethod().InstanceMethod().Produce()
                .ThrowException()
                .Produce();
            var instance = Activator.CreateInstance(type);

            Assert.Equal("made", Build.Call(instance, "Make", "made"));
            // MethodBase.Invoke wraps the thrown exception in TargetInvocationException, so the
            // generated one is read from InnerException.
            var thrown = Assert.Throws<TargetInvocationException>(() => Build.Call(instance, "Fail", "failed"));
            Assert.Equal("failed", Assert.IsType<InvalidOperationException>(thrown.InnerException).Message);
        }
    }
}
