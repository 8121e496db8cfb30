namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Reflection;
    using System.Reflection.Emit;
    using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;

    /// <summary>
    /// This class takes a class creator and adds a constructor and methods and abilites to set fields, custom attributes, and events.
    /// </summary>
    public class ClassBodyCreator : IClassBodyCreatorInternal
    {
        /// <summary>
        /// Creates an instance of the <see cref="ClassBodyCreator"/> class.
        /// </summary>
        /// <param name="typeBuilder">The current <see cref="TypeBuilder"/> with the new class.</param>
        /// <param name="classCreator">The instance of the <see cref="IClassCreatorInternal"/> this class belongs to.</param>
        public ClassBodyCreator(TypeBuilder typeBuilder, IClassCreatorInternal classCreator)
        {
            this.TypeBuilder = typeBuilder ?? throw new ArgumentNullException(nameof(typeBuilder));

            this.ClassCreator = classCreator ?? throw new ArgumentNullException(nameof(classCreator));

            // Keyed with the default string comparer, so field names are case-sensitive.
            this.FieldBuilders = new Dictionary<string, FieldBuilder>();

            // Overloads share one name in this list. They are told apart only by parameter types,
            // in IsDuplicateMethod.
            this.MethodCreators = new List<IMethodDefinition>();
        }

        /// <summary>
        /// Gets the <see cref="TypeBuilder"/> this belongs too.
        /// </summary>
        public TypeBuilder TypeBuilder { get; }

        /// <summary>
        /// Gets all the <see cref="FieldBuilder"/>s for this class.
        /// </summary>
        public Dictionary<string, FieldBuilder> FieldBuilders { get; }

        /// <summary>
        /// Gets all the <see cref="IMethodDefinition"/>s for this class.
        /// </summary>
        public List<IMethodDefinition> MethodCreators { get; }

        /// <summary>
        /// Gets the <see cref="IClassCreatorInternal"/> this class body belongs to.
        /// </summary>
        public IClassCreatorInternal ClassCreator { get; }

        /// <summary>
        /// Try to get a field builder.
        /// </summary>
        /// <param name="fieldName">The name of the field.</param>
        /// <param name="fieldBuilder">The <see cref="FieldBuilder"/> from the the field name provided.</param>
        /// <returns>A value indicating whether a <see cref="FieldBuilder"/> was retrieved.</returns>
        public bool TryGetFieldBuilder(string fieldName, out FieldBuilder fieldBuilder)
        {
            // The out value is cleared first, so every false return hands back null.
            fieldBuilder = null;

            // This will not throw an exception. The method will return false.
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                return false;
            }

            return this.FieldBuilders.TryGetValue(fieldName, out fieldBuilder);
        }

        /// <summary>
        /// Try to get a method builder.
        /// </summary>
        /// <param name="methodName">The name of the method.</param>
        /// <param name="methodBuilder">The <see cref="MethodBuilder"/> from the method name provided.</param>
        /// <returns>A value indicating whether a <see cref="MethodBuilder"/> was retrieved.</returns>
        public bool TryGetMethodBuilder(string methodName, out MethodBuilder methodBuilder)
        {
            methodBuilder = null;

            // This will not throw an exception. The method will return false.
            if (string.IsNullOrWhiteSpace(methodName))
            {
                return false;
            }

            // Find returns the first definition added under this name. With overloads, the
            // earliest one wins.
            IMethodDefinition methodDefinition = this.MethodCreators.Find(x => x.MethodName == methodName);

            if (methodDefinition != null)
            {
                methodBuilder = methodDefinition.MethodBuilder;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Create a new <see cref="IConstructorCreator"/> on the <see cref="TypeBuilder"/>.
        /// </summary>
        /// <returns>The <see cref="IConstructorCreator"/> that was created.</returns>
        public IConstructorCreator CreateConstructor()
        {
            // A new creator is returned on every call. Nothing here limits how many constructors a
            // class gets.
            return new ConstructorCreator(this);
        }

        /// <summary>
        /// Create a new <see cref="IClassAttributeCreator{IAttribute}"/>.
        /// </summary>
        /// <typeparam name="TType">The type of custom attribute to add to the class.</typeparam>
        /// <returns>The <see cref="IClassAttributeCreator{IAttribute}"/>.</returns>
        public IClassAttributeCreator<TType> AddClassAttribute<TType>() where TType : Attribute
        {
            return new ClassAttributeCreator<TType>(this);
        }

        /// <summary>
        /// Create a new <see cref="IFieldCreator"/> on the <see cref="TypeBuilder"/>.
        /// </summary>
        /// <param name="fieldType">The type the field should be, Example: typeof(string).</param>
        /// <param name="fieldName">The name to give the field being created.</param>
        /// <returns>The <see cref="IFieldCreator"/> that was created.</returns>
        public IFieldCreator CreateField(Type fieldType, string fieldName)
        {
            if (fieldType == null)
            {
                throw new ArgumentNullException(nameof(fieldType));
            }

            InputValidation.ThrowIfInvalidFieldName(fieldName, nameof(fieldName));

            // Only names already recorded in FieldBuilders count as taken. The comparison is
            // case-sensitive, so "id" and "Id" are both allowed.
            if (this.FieldBuilders.ContainsKey(fieldName))
            {
                throw new DuplicateNameException("The field " + fieldName + " is already defined");
            }

            return new FieldCreator(this, fieldType, fieldName);
        }

        /// <summary>
        /// Create a new <see cref="IMethodCreator"/> on the <see cref="TypeBuilder"/>.
        /// </summary>
        /// <param name="returnType">The type the method created should return or null if it should not return a value.</param>
        /// <param name="methodName">The name of the method being created this should be a unique name.</param>
        /// <returns>A new <see cref="IMethodCreator"/>.</returns>
        public IMethodCreator CreateMethod(string methodName, Type returnType = null)
        {
            // Throw if invalid method name.
            InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));

            // The name is validated, but uniqueness is not checked here. IsDuplicateMethod
            // compares the name together with the parameter types.
            return new MethodCreator(this, methodName, returnType);
        }

        /// <summary>
        /// Create a new <see cref="IEventCreator"/> on the <see cref="TypeBuilder"/>.
        /// </summary>
        /// <param name="eventType">The event type.</param>
        /// <param name="eventName">The event name.</param>
        /// <returns>The <see cref="IEventCreator"/> created.</returns>
        public IEventCreator CreateEvent(Type eventType, string eventName)
        {
            if (eventType == null)
            {
                throw new ArgumentNullException(nameof(eventType));
            }

            InputValidation.ThrowIfInvalidEventName(eventName, nameof(eventName));

            return new EventCreator(this, eventType, eventName);
        }

        /// <summary>
        /// Shows whether a method with the same name and parameters have already been added to class body.
        /// </summary>
        /// <param name="methodName">The name of the method.</param>
        /// <param name="methodParameters">The method parameters if there are any. Set to null if there are no parameters.</param>
        /// <returns>A value indicating whether the method name and parameter type ordering duplicates a method already in the class body.</returns>
        public bool IsDuplicateMethod(string methodName, List<IMethodParameter> methodParameters)
        {
            InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));

            // Pass an empty list for a method without parameters. Null throws instead of meaning
            // "no parameters".
            if (methodParameters == null)
            {
                throw new ArgumentNullException(nameof(methodParameters));
            }

            foreach (IMethodDefinition methodDefinition in this.MethodCreators)
            {
                // If method name has not been created yet then not duplicate.
                if (methodDefinition.MethodName != methodName)
                {
                    continue;
                }

                List<IMethodParameter> methodParametersTemp = methodDefinition.MethodParameters;
                // Only the parameter count and types are compared, never the return type. So
                // M(int) returning int duplicates M(int) returning void, while M(int) and M(int,
                // string) do not clash.
                if (methodParametersTemp.Count == methodParameters.Count)
                {
                    bool isDuplicate = true;
                    for (int i = 0; i < methodParametersTemp.Count; i++)
                    {
                        // Types must match exactly, with no assignability. M(object) and M(string)
                        // are not duplicates.
                        if (methodParameters[i].ParameterType != methodParametersTemp[i].ParameterType)
                        {
                            // Pushing the index to Count ends the loop on the first mismatch.
                            i = methodParametersTemp.Count;
                            isDuplicate = false;
                        }
                    }

                    if (isDuplicate)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Create type info for the generated instance class.
        /// </summary>
        /// <returns>The <see cref="TypeInfo"/> to use to create instances of the generated class.</returns>
        public TypeInfo Produce()
        {
            // This finishes the type. Fields, methods, events and class attributes must all be
            // added before this call.
            return this.TypeBuilder.CreateTypeInfo();
        }
    }
}
