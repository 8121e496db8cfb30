/*
 * Tests that types emitted through the Build fluent builder carry the attributes, fields and
 * events they were given. Each test chains builder calls in which every Produce() closes the
 * innermost open builder, and the final Produce() on the class body yields a Type. That Type is
 * then inspected by reflection or instantiated and called. Bad input, such as an unknown attribute
 * property or a repeated field name, is expected to throw while the chain is still being built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Xunit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator.Tests
{
    public class MemberTests
    {
        [Fact]
        public void AttributesAreReadBackWithTheirValues()
        {
            // The class attribute gets Text from a constructor argument and Level from a named
            // property, so both paths are covered. The field and method attributes set Text as a
            // property, and the constructor attribute sets it as a constructor argument. The
            // method attribute names its property "text" in lower case, and the assertion below
            // still expects that value to land in Text.
            var type = Build.Class("Attributed").Produce()
                .AddClassAttribute<NoteAttribute>().AddConstructorParameter("class").AddProperty("Level", 3).Produce()
                .CreateField(typeof(string), "field").PublicField()
                .AddFieldAttribute<NoteAttribute>().AddProperty("Text", "field").Produce().Produce()
                .CreateConstructor().PublicConstructor()
                .AddConstructorAttribute<NoteAttribute>().AddConstructorParameter("constructor").Produce().Produce()
                .ReturnFromMethod().Produce()
                .CreateMethod("Method").PublicMethod()
                .AddMethodAttribute<NoteAttribute>().AddProperty("text", "method").Produce().Produce()
                .ReturnFromMethod().Produce()
                .Produce();

            // GetCustomAttribute returns null when the attribute is absent, so a lost attribute
            // fails here with a NullReferenceException rather than an assertion message.
            var classNote = type.GetCustomAttribute<NoteAttribute>();
            Assert.Equal("class", classNote.Text);
            Assert.Equal(3, classNote.Level);
            Assert.Equal("field", type.GetField("field").GetCustomAttribute<NoteAttribute>().Text);
            // The emitted constructor takes no parameters, so it is looked up with
            // Type.EmptyTypes.
            Assert.Equal("constructor", type.GetConstructor(Type.EmptyTypes).GetCustomAttribute<NoteAttribute>().Text);
            Assert.Equal("method", type.GetMethod("Method").GetCustomAttribute<NoteAttribute>().Text);
        }

        [Fact]
        public void AnUnknownAttributePropertyThrows()
        {
            var classBody = Build.Class("UnknownProperty").Produce();

            // Each lambda stops before any Produce(), so the exception must be raised by the
            // attribute builder when the property is added.
            Assert.Throws<PropertyNotFoundException>(() => classBody.AddClassAttribute<NoteAttribute>().AddProperty("Missing", 1));
            Assert.Throws<PropertyNotFoundException>(() => classBody.CreateField(typeof(int), "field").AddFieldAttribute<NoteAttribute>().AddProperty("Missing", 1));
            Assert.Throws<PropertyNotFoundException>(() => classBody.CreateConstructor().AddConstructorAttribute<NoteAttribute>().AddProperty("Missing", 1));
            Assert.Throws<PropertyNotFoundException>(() => classBody.CreateMethod("Method").AddMethodAttribute<NoteAttribute>().AddProperty("Missing", 1));
        }

        [Fact]
        public void FieldsHaveTheirAttributesAndConstantValue()
        {
            var classBody = Build.Class("Fields").Produce()
                .CreateField(typeof(int), "publicField").PublicField().Produce()
                .CreateField(typeof(int), "privateField").PrivateField().Produce()
                .CreateField(typeof(int), "staticField").PublicField().StaticField().Produce()
                .CreateField(typeof(int), "readOnlyField").PublicField().ReadOnlyField().Produce()
                .CreateField(typeof(string), "constField").PublicField().ConstField("constant").Produce();

            // The class body already holds publicField, so the name is rejected when CreateField
            // is called. The same classBody is produced afterwards, so the test expects it to
            // remain usable after the failed call.
            Assert.Throws<DuplicateNameException>(() => classBody.CreateField(typeof(string), "publicField"));
            var type = classBody.Produce();
            // GetField without flags finds only public members, so privateField needs NonPublic in
            // the lookup.
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            Assert.True(type.GetField("publicField").IsPublic);
            Assert.True(type.GetField("privateField", all).IsPrivate);
            Assert.True(type.GetField("staticField").IsStatic);
            Assert.True(type.GetField("readOnlyField").IsInitOnly);
            // ConstField makes a literal field, whose value is embedded in metadata, and
            // GetValue(null) reads it back with no instance.
            Assert.True(type.GetField("constField").IsLiteral);
            Assert.Equal("constant", type.GetField("constField").GetValue(null));
        }

        [Fact]
        public void EventsCallTheirHandlersUntilRemoved()
        {
            // Say and Shout raise their events by calling Invoke on the backing delegate field.
            // CheckForNullBeforeCall skips that call when no handler is attached, so the calls
            // after the handlers are removed do nothing instead of throwing.
            var type = Build.Class("Events").Produce()
                .CreateEvent(typeof(Action<string>), "Said").PublicEvent().Produce()
                .CreateEvent(typeof(Action<string>), "Shouted").PublicEvent().StaticEvent().Produce()
                .CreateMethod("Say").PublicMethod().AddParameter<string>("text").Produce()
                .CallMethodOnField("Said", "Invoke").CheckForNullBeforeCall()
                .AddMethodParameterFromParameter<string>("text").PublicMethod().InstanceMethod().Produce()
                .ReturnFromMethod().Produce()
                .CreateMethod("Shout").PublicMethod().StaticMethod().AddParameter<string>("text").Produce()
                .CallMethodOnField("Shouted", "Invoke").CheckForNullBeforeCall()
                .AddMethodParameterFromParameter<string>("text").PublicMethod().InstanceMethod().Produce()
                .ReturnFromMethod().Produce()
                .Produce();
            var instance = Activator.CreateInstance(type);
            var heard = new List<string>();
            Action<string> handler = heard.Add;

            type.GetEvent("Said").AddEventHandler(instance, handler);
            // Shouted is static, so its handler is attached with a null target.
            type.GetEvent("Shouted").AddEventHandler(null, handler);
            Build.Call(instance, "Say", "one");
            type.GetMethod("Shout").Invoke(null, new object[] { "two" });
            type.GetEvent("Said").RemoveEventHandler(instance, handler);
            type.GetEvent("Shouted").RemoveEventHandler(null, handler);
            Build.Call(instance, "Say", "three");
            type.GetMethod("Shout").Invoke(null, new object[] { "four" });

            // Only "one" and "two" are recorded, because both handlers were removed before "three"
            // and "four" were raised.
            Assert.Equal(new[] { "one", "two" }, heard);
        }
    }
}
