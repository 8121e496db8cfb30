namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    using System;
    using System.Reflection;
    using System.Reflection.Emit;

    /// <summary>
    /// This class creates an event of a class, with its backing field and its add and remove methods.
    /// </summary>
    public class EventCreator : IEventCreatorInternal
    {
        /// <summary>
        /// Creates a new instance of the <see cref="EventCreator"/> class.
        /// </summary>
        /// <param name="classCreator">The instance of the <see cref="IClassBodyCreatorInternal"/> this event belongs to.</param>
        /// <param name="eventType">The delegate type of the event.</param>
        /// <param name="eventName">The name of the event.</param>
        public EventCreator(IClassBodyCreatorInternal classCreator, Type eventType, string eventName)
        {
            this.ClassBodyCreator = classCreator ?? throw new ArgumentNullException(nameof(classCreator));

            this.EventType = eventType ?? throw new ArgumentNullException(nameof(eventType));

            this.EventName = eventName;
        }

        /// <summary>
        /// Gets the <see cref="IClassBodyCreatorInternal"/> this event belongs to.
        /// </summary>
        public IClassBodyCreatorInternal ClassBodyCreator { get; }

        /// <summary>
        /// Gets the delegate type of the event.
        /// </summary>
        public Type EventType { get; }

        /// <summary>
        /// Gets the name of the event.
        /// </summary>
        public string EventName { get; }

        /// <summary>
        /// Gets or sets the method attributes of the add and remove methods of the event.
        /// </summary>
        public MethodAttributes MethodAttributes { get; set; }

        /// <summary>
        /// Creates this as a public event.
        /// </summary>
        /// <returns>The <see cref="IEventCreator"/>.</returns>
        public IEventCreator PublicEvent()
        {
            this.MethodAttributes |= MethodAttributes.Public;
            return this;
        }

        /// <summary>
        /// Creates this as a private event.
        /// </summary>
        /// <returns>The <see cref="IEventCreator"/>.</returns>
        public IEventCreator PrivateEvent()
        {
            this.MethodAttributes |= MethodAttributes.Private;
            return this;
        }

        /// <summary>
        /// Creates this as a static event.
        /// </summary>
        /// <returns>The <see cref="IEventCreator"/>.</returns>
        public IEventCreator StaticEvent()
        {
            this.MethodAttributes |= MethodAttributes.Static;
            return this;
        }

        /// <summary>
        /// Defines the event, its backing field of the same name and its add and remove methods.
        /// </summary>
        /// <returns>The <see cref="IClassBodyCreator"/> this event belongs to.</returns>
        public IClassBodyCreator Produce()
        {
            // The backing field is always private and only copies the event's static flag. Its
            // access level never comes from the event's attributes.
            FieldAttributes fieldAttributes = this.MethodAttributes.HasFlag(MethodAttributes.Static) ? FieldAttributes.Private | FieldAttributes.Static : FieldAttributes.Private;
            FieldBuilder fieldBuilder = this.ClassBodyCreator.TypeBuilder.DefineField(this.EventName, this.EventType, fieldAttributes);
            // The field is registered under the event's name, which is also its name in the type.
            this.ClassBodyCreator.FieldBuilders.Add(this.EventName, fieldBuilder);

            EventBuilder eventBuilder = this.ClassBodyCreator.TypeBuilder.DefineEvent(this.EventName, EventAttributes.None, this.EventType);
            // The accessors are named add_<name> and remove_<name> and are built on
            // Delegate.Combine and Delegate.Remove respectively.
            eventBuilder.SetAddOnMethod(this.DefineAccessor("add_", nameof(Delegate.Combine), fieldBuilder));
            eventBuilder.SetRemoveOnMethod(this.DefineAccessor("remove_", nameof(Delegate.Remove), fieldBuilder));
            return this.ClassBodyCreator;
        }

        /// <summary>
        /// Defines an accessor that combines the handler given with the backing field, or removes it from it.
        /// </summary>
        /// <param name="prefix">The prefix of the accessor name.</param>
        /// <param name="delegateMethodName">The <see cref="Delegate"/> method applied to the field and the handler.</param>
        /// <param name="fieldBuilder">The backing field of the event.</param>
        /// <returns>The <see cref="MethodBuilder"/> of the accessor.</returns>
        private MethodBuilder DefineAccessor(string prefix, string delegateMethodName, FieldBuilder fieldBuilder)
        {
            // Each accessor returns void and takes one handler of the event's delegate type.
            // SpecialName and HideBySig are added on top of the event's own attributes.
            MethodBuilder methodBuilder = this.ClassBodyCreator.TypeBuilder.DefineMethod(prefix + this.EventName, this.MethodAttributes | MethodAttributes.SpecialName | MethodAttributes.HideBySig, null, new[] { this.EventType });
            ILGenerator ilGenerator = methodBuilder.GetILGenerator();
            // In a static accessor there is no "this", so the handler is argument 0. The stack
            // ends up holding the field value, then the handler.
            if (fieldBuilder.IsStatic)
            {
                ilGenerator.Emit(OpCodes.Ldsfld, fieldBuilder);
                ilGenerator.Emit(OpCodes.Ldarg_0);
            }
            else
            {
                // The first "this" is the target of the final stfld, and the second loads the
                // current field value. The handler is argument 1.
                ilGenerator.Emit(OpCodes.Ldarg_0);
                ilGenerator.Emit(OpCodes.Ldarg_0);
                ilGenerator.Emit(OpCodes.Ldfld, fieldBuilder);
                ilGenerator.Emit(OpCodes.Ldarg_1);
            }

            // Combine and Remove return Delegate, so the result is cast back to the event type
            // before it is stored in the typed field.
            ilGenerator.Emit(OpCodes.Call, typeof(Delegate).GetMethod(delegateMethodName, new[] { typeof(Delegate), typeof(Delegate) }));
            ilGenerator.Emit(OpCodes.Castclass, this.EventType);
            ilGenerator.Emit(fieldBuilder.IsStatic ? OpCodes.Stsfld : OpCodes.Stfld, fieldBuilder);
            ilGenerator.Emit(OpCodes.Ret);
            return methodBuilder;
        }
    }
}
