/*
 * Compiles expression trees into a strongly typed getter and setter for one property. The generic
 * arguments must match the property's own type and declaring type exactly. Both delegates are
 * built eagerly in the constructor, and Get and Set simply forward to them.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Reflection
{
    internal class FastProperty<TObjType, TPropType>
    {
        private Func<TObjType, TPropType> GetDelegate;
        private Action<TObjType, TPropType> SetDelegate;
        public PropertyInfo Property { get; private set; }

        public FastProperty(PropertyInfo property)
        {
            Property = property;

            // Equality is exact, so a TPropType that is a base type or an interface of the
            // property type is rejected here.
            if (Property.PropertyType != typeof(TPropType))
                throw new ArgumentException("Property type does not match generic type parameter TPropType");

            // A property inherited from a base class has that base class as its DeclaringType, so
            // TObjType must be the base class itself, not a subclass.
            if (Property.DeclaringType != typeof(TObjType))
                throw new ArgumentException("Property declaring type does not match generic type parameter TObjType");

            InitializeGet();

            // Both accessors are compiled in the constructor, so each instance needs the property
            // to expose a public get method and a public set method.
            InitializeSet();
        }

        private void InitializeGet()
        {
            ParameterExpression obj = Expression.Parameter(typeof(TObjType), "instance");
            // GetGetMethod() with no argument finds only a public accessor, unlike the untyped
            // FastProperty, which passes true.
            Expression propExp = Expression.Call(obj, Property.GetGetMethod());
            // Compiling happens once per instance; after that, each Get call is a plain delegate
            // invocation.
            GetDelegate = Expression.Lambda<Func<TObjType, TPropType>>(propExp, obj).Compile();
        }

        private void InitializeSet()
        {
            ParameterExpression obj = Expression.Parameter(typeof(TObjType), "instance");
            ParameterExpression param = Expression.Parameter(typeof(TPropType), "value");
            Expression setExp = Expression.Call(obj, Property.GetSetMethod(), param);
            SetDelegate = Expression.Lambda<Action<TObjType, TPropType>>(setExp, obj, param).Compile();
        }

        public TPropType Get(TObjType instance)
        {
            return GetDelegate(instance);
        }

        public void Set(TObjType instance, TPropType value)
        {
            SetDelegate(instance, value);
        }
    }
}
