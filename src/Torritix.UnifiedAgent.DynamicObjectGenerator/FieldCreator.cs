using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
    /// <summary>Class for creating a field of a class</summary>
    public class FieldCreator : IFieldCreatorInternal
    {
        /// <summary>
        /// Read by Produce only when the Literal flag is set. It holds the value given to
        /// ConstField.
        /// </summary>
        private object _constantValue;

        /// <summary>Constructor</summary>
        /// <param name="classCreator">The class body creator</param>
        /// <param name="fieldType">The type of the field</param>
        /// <param name="fieldName">The name of the field</param>
        public FieldCreator(IClassBodyCreatorInternal classCreator, Type fieldType, string fieldName)
        {
            ClassBodyCreator = classCreator ?? throw new ArgumentNullException(nameof(classCreator));
            FieldType = fieldType ?? throw new ArgumentNullException(nameof(fieldType));
            // Only classCreator and fieldType are null-checked; fieldName goes to DefineField as
            // given.
            FieldName = fieldName;
            FieldCustomAttributes = new List<CustomAttributeBuilder>();
        }

        /// <summary>Gets the class body creator</summary>
        public IClassBodyCreatorInternal ClassBodyCreator { get; }

        /// <summary>Gets the type of the field</summary>
        public Type FieldType { get; }

        /// <summary>Gets the name of the field</summary>
        public string FieldName { get; }

        /// <summary>Gets or sets the attributes of the field</summary>
        public FieldAttributes FieldAttributes { get; set; }

        /// <summary>Gets the custom attributes of the field</summary>
        public List<CustomAttributeBuilder> FieldCustomAttributes { get; }

        /// <summary>Field is of public access</summary>
        public IFieldCreator PublicField()
        {
            // The access methods OR their flag into FieldAttributes, and nothing here clears a
            // flag set earlier.
            FieldAttributes |= FieldAttributes.Public;
            return this;
        }

        /// <summary>Field is of private access</summary>
        public IFieldCreator PrivateField()
        {
            FieldAttributes |= FieldAttributes.Private;
            return this;
        }

        /// <summary>Field is static</summary>
        public IFieldCreator StaticField()
        {
            FieldAttributes |= FieldAttributes.Static;
            return this;
        }

        /// <summary>Field can only be set in a constructor</summary>
        public IFieldCreator ReadOnlyField()
        {
            FieldAttributes |= FieldAttributes.InitOnly;
            return this;
        }

        /// <summary>Field is a constant of the value given</summary>
        /// <param name="defaultValue">The value of the constant</param>
        public IFieldCreator ConstField(object defaultValue)
        {
            // A literal field must also be static, so ConstField sets both flags. A constant needs
            // no separate StaticField call.
            FieldAttributes |= FieldAttributes.Static | FieldAttributes.Literal;
            _constantValue = defaultValue;
            return this;
        }

        /// <summary>Field attribute definition</summary>
        /// <typeparam name="TType">The attribute type</typeparam>
        public IFieldAttributeCreator<TType> AddFieldAttribute<TType>() where TType : Attribute
        {
            return new FieldAttributeCreator<TType>(ClassBodyCreator, this);
        }

        /// <summary>Method for producing the work of defining the field on the class</summary>
        /// <returns>The class body creator parent object</returns>
        public IClassBodyCreator Produce()
        {
            var fieldBuilder = ClassBodyCreator.TypeBuilder.DefineField(FieldName, FieldType, FieldAttributes);
            // If Literal was set through the FieldAttributes setter and ConstField was never
            // called, the constant stored here is null.
            if (FieldAttributes.HasFlag(FieldAttributes.Literal))
                fieldBuilder.SetConstant(_constantValue);

            // Custom attributes are applied only here, so they must be added to
            // FieldCustomAttributes before Produce runs.
            foreach (var fieldCustomAttribute in FieldCustomAttributes)
                fieldBuilder.SetCustomAttribute(fieldCustomAttribute);

            // The field is registered under its name, which is how emitted calls find it again.
            // Each field name is produced once.
            ClassBodyCreator.FieldBuilders.Add(FieldName, fieldBuilder);
            return ClassBodyCreator;
        }
    }
}
