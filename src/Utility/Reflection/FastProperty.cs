/*
 * Builds and compiles expression-tree delegates for one property's getter and setter, so repeated
 * reads and writes avoid reflection invoke calls. Compilation happens once, in the constructor;
 * Get and Set then just call the stored delegates. The non-generic type passes the value as object
 * and boxes results, while the generic type keeps the value typed as TPropType. Both accept the
 * instance as object.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Utility.Reflection
{
    internal class FastProperty
    {
        private Func<object, object> GetDelegate;
        private Action<object, object> SetDelegate;

        public PropertyInfo Property { get; private set; }

        public FastProperty(PropertyInfo property)
        {
            Property = property;
            InitializeGet();
            InitializeSet();
        }

        private void InitializeGet()
        {
            var instance = Expression.Parameter(typeof(object), "instance");
            // Reference types use TypeAs; value types need Convert, because TypeAs cannot produce
            // a non-nullable value type.
            var instanceCast = (!Property.DeclaringType.IsValueType) ? Expression.TypeAs(instance, Property.DeclaringType) : Expression.Convert(instance, Property.DeclaringType);
            // The getter's result is cast to object so value-type properties come back boxed.
            // GetGetMethod with no arguments returns only a public getter, so a property without
            // one makes this construction throw.
            GetDelegate = Expression.Lambda<Func<object, object>>(Expression.TypeAs(Expression.Call(instanceCast, Property.GetGetMethod()), typeof(object)), instance).Compile();
        }

        private void InitializeSet()
        {
            var instance = Expression.Parameter(typeof(object), "instance");
            var value = Expression.Parameter(typeof(object), "value");
            // Unbox rather than Convert, so the setter call targets the value inside the box
            // passed in.
            var instanceCast = (!Property.DeclaringType.IsValueType) ? Expression.TypeAs(instance, Property.DeclaringType) : Expression.Unbox(instance, Property.DeclaringType);
            // Value-typed properties need Convert to unbox the incoming object; reference types
            // use TypeAs.
            var valueCast = (!Property.PropertyType.IsValueType) ? Expression.TypeAs(value, Property.PropertyType) : Expression.Convert(value, Property.PropertyType);
            // GetSetMethod returns only a public setter, so read-only or non-public setters make
            // the constructor throw here, as with the getter.
            SetDelegate = Expression.Lambda<Action<object, object>>(Expression.Call(instanceCast, Property.GetSetMethod(), valueCast), new ParameterExpression[] { instance, value }).Compile();
        }

        public object Get(object instance)
        {
            return GetDelegate(instance);
        }

        public void Set(object instance, object value)
        {
            SetDelegate(instance, value);
        }
    }

    /// <summary>
    /// Same as FastProperty, but the value stays typed as TPropType, which avoids boxing and
    /// casting the property value.
    /// </summary>
    internal class FastProperty<TPropType>
    {
        private Func<object, TPropType> GetDelegate;
        private Action<object, TPropType> SetDelegate;

        public PropertyInfo Property { get; private set; }

        public FastProperty(PropertyInfo property)
        {
            Property = property;
            InitializeGet();
            InitializeSet();
        }

        private void InitializeGet()
        {
            var instance = Expression.Parameter(typeof(object), "instance");
            var instanceCast = (!Property.DeclaringType.IsValueType) ? Expression.TypeAs(instance, Property.DeclaringType) : Expression.Convert(instance, Property.DeclaringType);
            // No cast on the result, so the property's type has to fit TPropType for the lambda to
            // build.
            GetDelegate = Expression.Lambda<Func<object, TPropType>>(Expression.Call(instanceCast, Property.GetGetMethod()), instance).Compile();
        }

        private void InitializeSet()
        {
            var instance = Expression.Parameter(typeof(object), "instance");
            var value = Expression.Parameter(typeof(TPropType), "value");
            var instanceCast = (!Property.DeclaringType.IsValueType) ? Expression.TypeAs(instance, Property.DeclaringType) : Expression.Unbox(instance, Property.DeclaringType);
            // The value parameter is already TPropType, so it goes to the setter uncast.
            SetDelegate = Expression.Lambda<Action<object, TPropType>>(Expression.Call(instanceCast, Property.GetSetMethod(), value), new ParameterExpression[] { instance, value }).Compile();
        }

        public TPropType Get(object instance)
        {
            // Compiled once in the constructor; each call here only invokes the delegate.
            return GetDelegate(instance);
        }

        public void Set(object instance, TPropType value)
        {
            SetDelegate(instance, value);
        }
    }
}
