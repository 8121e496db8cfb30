/*
 * Collects a method's name, return type, attributes, parameters and custom attributes, then
 * defines the method on the class's TypeBuilder. Configuration calls mutate this creator and
 * return it, and Produce must come last, because it reads MethodAttributes and the parameter list
 * at that moment to fix the signature. Produce registers a MethodDefinition with the class body
 * creator and returns a MethodBodyCreator. That body creator keeps calling back into
 * TryGetParameterNumber and TryGetParameter here to map parameter names to argument slots.
 */
using System;
using Torritix.UnifiedAgent.DynamicObjectGenerator.Validation;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Torritix.UnifiedAgent.DynamicObjectGenerator
{
	/// <summary>
	/// This method creates the methods using the appropriate name, number and types of parameters and the return type of the method.
	/// </summary>
	public class MethodCreator : IMethodCreatorInternal
	{
		public MethodCreator(IClassBodyCreatorInternal classBodyCreator, string methodName, Type returnType = null)
		{
			this.ClassBodyCreator = classBodyCreator ?? throw new ArgumentNullException(nameof(classBodyCreator));

			InputValidation.ThrowIfInvalidMethodName(methodName, nameof(methodName));
			this.MethodName = methodName;

			this.MethodParameterList = new List<IMethodParameter>();
			// A null return type means void; MethodBodyCreator uses that to refuse returning a
			// value.
			this.ReturnType = returnType;

			this.MethodCustomAttributes = new List<CustomAttributeBuilder>();
		}

		private const string thisName = "this";

		public IClassBodyCreatorInternal ClassBodyCreator { get; }

		public string MethodName { get; }

		public MethodAttributes MethodAttributes { get; set; }
		
		public Type ReturnType { get; }
		
		public List<IMethodParameter> MethodParameterList { get; }

		/// <summary>
		/// Maps a name to an IL argument slot. "this" gives slot 0 for an instance method and fails
		/// for a static one; other names give their declared index, plus one for instance methods,
		/// since slot 0 holds the instance. For example, the first declared parameter of an
		/// instance method gives 1.
		/// </summary>
		public bool TryGetParameterNumber(string parameterName, out byte parameterNumber)
		{
			parameterNumber = 0;
			
			if (String.IsNullOrWhiteSpace(parameterName))
			{
				return false;
			}

			if (parameterName == thisName && !IsStaticMethod())
			{
				return true;
			}

			if (parameterName == thisName && IsStaticMethod())
			{
				return false;
			}
			
			// ReSharper disable once InlineOutVariableDeclaration
			IMethodParameter methodParameter;

			if (!TryGetParameter(parameterName, out methodParameter))
			{
				return false;
			}

			parameterNumber = methodParameter.ParameterNumber;
			
			if (!MethodAttributes.HasFlag(MethodAttributes.Static))
			{
				parameterNumber++;
			}

			return true;
		}

		/// <summary>
		/// Returns the first parameter whose name matches exactly; a blank name fails without
		/// searching.
		/// </summary>
		public bool TryGetParameter(string parameterName, out IMethodParameter parameter)
		{
			parameter = null;
			
			if (String.IsNullOrWhiteSpace(parameterName))
			{
				return false;
			}

			parameter = MethodParameterList.Find(x => x.ParameterName == parameterName);
			return parameter != null;
		}

		public bool IsStaticMethod()
		{
			return MethodAttributes.HasFlag(MethodAttributes.Static);
		}

		public List<CustomAttributeBuilder> MethodCustomAttributes { get; }

		public IMethodCreator AddParameter<TType>(string name, ParameterAttributes parameterAttributes = ParameterAttributes.None, object defaultValue = null)
		{
			InputValidation.ThrowIfInvalidParameterName(name, nameof(name));
			return AddParameter(typeof(TType), name, parameterAttributes, defaultValue);
		}
		
		public IMethodCreator AddParameter(Type parameterType, string name, ParameterAttributes parameterAttributes = ParameterAttributes.None, object defaultValue = null)
		{
			if (parameterType == null)
			{
				throw new ArgumentNullException(nameof(parameterType));
			}
			
			InputValidation.ThrowIfInvalidParameterName(name, nameof(name));
			
			// The index is the list count before adding, so parameters are numbered from 0 in the
			// order they are added.
			this.MethodParameterList.Add(new MethodParameter(parameterType, name, (byte) MethodParameterList.Count, parameterAttributes, defaultValue));
			return this;
		}
		
		/// <summary>
		/// Public and private are exclusive: asking for one after the other has been set throws
		/// InvalidOperationException.
		/// </summary>
		public IMethodCreator PublicMethod()
		{
			if (MethodAttributes.HasFlag(MethodAttributes.Private))
			{
				throw new InvalidOperationException($@"Method is already marked {MethodAttributes.Private}");
			}
			MethodAttributes |= MethodAttributes.Public;
			return this;
		}

		public IMethodCreator PrivateMethod()
		{
			if (MethodAttributes.HasFlag(MethodAttributes.Public))
			{
				throw new InvalidOperationException($@"Method is already marked {MethodAttributes.Public}");
			}
			
			MethodAttributes |= MethodAttributes.Private;
			return this;
		}
		
		public IMethodCreator StaticMethod()
		{
			MethodAttributes |= MethodAttributes.Static;
			return this;
		}
		
		public IMethodCreator HideBySignature()
		{
			MethodAttributes |= MethodAttributes.HideBySig;
			return this;
		}
		
		public IMethodCreator VirtualMethod()
		{
			MethodAttributes |= MethodAttributes.Virtual;
			return this;
		}
		
		public IMethodCreator FinalMethod()
		{
			MethodAttributes |= MethodAttributes.Final;
			return this;
		}
		
		public IMethodCreator NewSlot()
		{
			MethodAttributes |= MethodAttributes.NewSlot;
			return this;
		}

		public IMethodAttributeCreator<TType> AddMethodAttribute<TType>() where TType : System.Attribute
		{
			return new MethodAttributeCreator<TType>(ClassBodyCreator, this);
		}

		public IMethodBodyCreator Produce()
		{
			// A duplicate name with the same parameter list throws DuplicateNameException before
			// anything is defined.
			if (this.ClassBodyCreator.IsDuplicateMethod(MethodName, MethodParameterList))
			{
				throw new DuplicateNameException("A method with the name " + MethodName + " and same signature already exist");
			}

			MethodBuilder methodBuilder;
			
			if (MethodParameterList.Any())
			{
				// The parameter types are copied into an array here, so parameters added after
				// Produce do not change the defined method.
				methodBuilder = this.ClassBodyCreator.TypeBuilder.DefineMethod(MethodName, MethodAttributes, CallingConventions.Standard, ReturnType, MethodParameterList.Select(t => t.ParameterType).ToArray());
				// These are defaulted to 1.
				// According to https://www.codemag.com/Article/1111061/Method-Parameters-in-Reflection.Emit
				// if the method is an instance method, then the 0th parameter is the object the method is called on.
				
				int offset = 1;
				for (var i = 0; i < MethodParameterList.Count; i++)
				{
					// DefineParameter numbers parameters from 1 whether or not the method is
					// static, with 0 reserved for the return value, so the i-th list entry goes to
					// position i + 1.
					ParameterBuilder parameterBuilder = methodBuilder.DefineParameter(i + offset, MethodParameterList[i].ParameterAttributes, MethodParameterList[i].ParameterName);
					
					// A default constant is written only when the parameter's attributes make it
					// optional.
					if (parameterBuilder.IsOptional)
					{
						// ReSharper disable once PossibleNullReferenceException
						parameterBuilder.SetConstant(MethodParameterList[i].DefaultValue);
					}
				}
			}
			else
			{
				methodBuilder = this.ClassBodyCreator.TypeBuilder.DefineMethod(MethodName, MethodAttributes, CallingConventions.Standard, ReturnType, Type.EmptyTypes);
			}

			foreach (CustomAttributeBuilder methodCustomAttribute in MethodCustomAttributes)
			{
				methodBuilder.SetCustomAttribute(methodCustomAttribute);
			}

			// The definition is recorded with the class body creator under this method's name,
			// return type and builder.
			this.ClassBodyCreator.MethodCreators.Add(new MethodDefinition(this.MethodName, this.ReturnType, methodBuilder, this.MethodParameterList));
			
			return new MethodBodyCreator(methodBuilder, this);
		}
	}
}
