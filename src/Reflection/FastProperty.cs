/*
 * Builds object-typed getter and setter delegates for a property of a reference type, so callers
 * can read and write it without going through reflection on each call. The constructor first
 * rejects properties declared on value types. It then uses reflection once to close a private
 * generic helper over the declaring type and the property type. That helper binds the accessor to
 * a strongly typed delegate and wraps it in a lambda that casts the object arguments. Set is left
 * null when the property cannot be written.
 */
using System;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Reflection
{
    internal class FastProperty
    {
        #region Static
        private static Func<object, object> GetUntypedGetMethod(PropertyInfo property)
        {
            // Finds the private generic ConvertGetToUntyped by its string name, closes it over
            // DeclaringType and PropertyType, and invokes it, so renaming that method breaks this
            // lookup at run time rather than at compile time.
            return (Func<object, object>)typeof(FastProperty).GetMethod("ConvertGetToUntyped", BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(property.DeclaringType, property.PropertyType).Invoke(null, new object[] { property });
        }

        private static Func<object, object> ConvertGetToUntyped<TTarget, TReturn>(PropertyInfo property) where TTarget : class
        {
            // GetGetMethod(true) also returns a non-public getter, and the delegate is
            // open-instance: its first parameter receives the target object.
            Func<TTarget, TReturn> func = (Func<TTarget, TReturn>)Delegate.CreateDelegate(typeof(Func<TTarget, TReturn>), property.GetGetMethod(true));
            // Each call casts the target to TTarget, so an object of another type throws
            // InvalidCastException, and a value-type TReturn result is boxed into the object
            // return.
            return new Func<object, object>((target) => func.Invoke((TTarget)target));
        }

        private static Action<object, object> GetUntypedSetMethod(PropertyInfo property)
        {
            // Mirrors GetUntypedGetMethod, closing ConvertSetToUntyped over the same two types.
            return (Action<object, object>)typeof(FastProperty).GetMethod("ConvertSetToUntyped", BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(property.DeclaringType, property.PropertyType).Invoke(null, new object[] { property });
        }

        private static Action<object, object> ConvertSetToUntyped<TTarget, TParam>(PropertyInfo property) where TTarget : class
        {
            Action<TTarget, TParam> proc = (Action<TTarget, TParam>)Delegate.CreateDelegate(typeof(Action<TTarget, TParam>), property.GetSetMethod(true));
            // The (TParam) cast unboxes a value-type argument, so passing null for a value-type
            // property throws, and passing a differently typed value throws InvalidCastException.
            return new Action<object, object>((target, param) => proc.Invoke((TTarget)target, (TParam)param));
        }
        #endregion Static

        public PropertyInfo Property { get; private set; }
        public Func<object, object> Get { get; private set; }
        public Action<object, object> Set { get; private set; }

        public FastProperty(PropertyInfo property)
        {
            Property = property;

            // This check runs before any delegate is built, because both helpers constrain TTarget
            // to class and MakeGenericMethod would otherwise fail with a less direct error.
            if (Property.DeclaringType.IsValueType)
                throw new ArgumentException("Cannot handle properties on value types");

            Get = GetUntypedGetMethod(property);
            // CanWrite is true for a private setter as well, and GetSetMethod(true) picks that
            // setter up; for a read-only property Set stays null, so callers must test it before
            // invoking.
            Set = property.CanWrite ? GetUntypedSetMethod(property) : null;
        }
    }
}
