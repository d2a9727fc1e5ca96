/*
 * Compiles a call to the parameterless constructor of a type into a Func<object> once, so that
 * each later CreateInstance call avoids per-call reflection.
 */
using System;
using System.Linq.Expressions;

namespace Telmetra.StarDynasties.Engine.Reflection
{
    internal class FasterCreateInstance
    {
        public Func<object> CreateInstance { get; private set; }

        public FasterCreateInstance(Type type)
        {
            Expression newExp = Expression.New(type);
            // The lambda body must have type object; a reference type converts implicitly, but a
            // value type needs this explicit boxing conversion, or Expression.Lambda throws.
            if (type.IsValueType)
                newExp = Expression.Convert(newExp, typeof(object));

            var lambda = Expression.Lambda<Func<object>>(newExp);

            CreateInstance = lambda.Compile();
        }
    }
}
