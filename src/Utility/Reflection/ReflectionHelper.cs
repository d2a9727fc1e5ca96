/*
 * Collects every instance field or property of a type, public and non-public, including those
 * declared on base types. It does this by asking each type in the base chain for its own members
 * and concatenating the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Utility.Reflection
{
    internal static class ReflectionHelper
    {
        public static IEnumerable<FieldInfo> GetAllInstanceFields(Type t)
        {
            if (t == null)
                return Enumerable.Empty<FieldInfo>();

            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic |
                                 BindingFlags.Instance | BindingFlags.DeclaredOnly;
            // DeclaredOnly at each level plus recursion on BaseType brings in base-class private
            // fields, which a single GetFields call leaves out. The most derived type's fields
            // come first, and recursion ends when BaseType is null.
            return t.GetFields(flags).Concat(GetAllInstanceFields(t.BaseType));
        }

        public static IEnumerable<PropertyInfo> GetAllInstanceProperties(Type t)
        {
            if (t == null)
                return Enumerable.Empty<PropertyInfo>();

            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic |
                                 BindingFlags.Instance | BindingFlags.DeclaredOnly;
            // Same walk as for fields, with the derived type's properties first, so an override or
            // a hiding property can appear once per declaring level.
            return t.GetProperties(flags).Concat(GetAllInstanceProperties(t.BaseType));
        }
    }
}
