/*
 * Class-level attribute that marks a type as enabled or disabled, with a static helper that reads
 * it and falls back to a caller-supplied default.
 */
using System;

namespace Telmetra.StarDynasties.Engine.Reflection
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    internal class IsEnabled : Attribute
    {
        public bool Value { get; private set; }

        /// <summary>
        /// A bare [IsEnabled] marks the type as enabled.
        /// </summary>
        public IsEnabled(bool value = true)
        {
            Value = value;
        }

        public static bool CheckType(Type type, bool defaultValue)
        {
            // Because inherit is true and AllowMultiple is false, a base class's attribute applies
            // to unmarked subclasses. For example, with [IsEnabled(false)] on a base class and
            // nothing on the subclass, CheckType returns false whatever defaultValue is.
            Attribute[] attrs = (Attribute[])type.GetCustomAttributes(typeof(IsEnabled), true);
            if (attrs.Length == 0)
                return defaultValue;

            return (attrs[0] as IsEnabled).Value;
        }
    }
}
