/*
 * Declares internal attribute types under System and Newtonsoft.Json names so code using them
 * compiles against this assembly. The types carry only the values given to their constructors and
 * properties, and the IgnoresAccessChecksTo constructor keeps nothing.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
        }
    }
}

namespace System.Diagnostics.CodeAnalysis
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field
        | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = true)]
    internal sealed class NotNullAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    internal sealed class NotNullWhenAttribute : Attribute
    {
        public NotNullWhenAttribute(bool returnValue) => ReturnValue = returnValue;
        public bool ReturnValue { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    internal class DoesNotReturnIfAttribute : Attribute
    {
        public DoesNotReturnIfAttribute(bool parameterValue) => ParameterValue = parameterValue;
        public bool ParameterValue { get; }
    }
}

namespace Newtonsoft.Json
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = false)]
    internal sealed class JsonArrayAttribute : JsonContainerAttribute
    {
        /// <summary>
        /// This field is set either by the bool constructor or through the AllowNullItems property.
        /// </summary>
        private bool _allowNullItems;

        public bool AllowNullItems
        {
            get => _allowNullItems;
            set => _allowNullItems = value;
        }

        public JsonArrayAttribute()
        {
        }

        public JsonArrayAttribute(bool allowNullItems) => _allowNullItems = allowNullItems;

        /// <summary>
        /// The id is handed to the JsonContainerAttribute base. AllowNullItems stays false in this
        /// case.
        /// </summary>
        public JsonArrayAttribute(string id) : base(id)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Constructor, AllowMultiple = false)]
    internal sealed class JsonConstructorAttribute : Attribute
    {
    }
}
