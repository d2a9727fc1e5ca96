/*
 * Static reflection helpers, set up once when the type initializer snapshots every type in every
 * assembly loaded in the current AppDomain. Lookups that are repeated often are cached per key:
 * instance factories per Type and compiled field getters per FieldInfo. The other delegate
 * builders compile a fresh expression tree on every call. Each delegate takes its target as object
 * and casts it to the declaring type of the member. Field and property listings walk the BaseType
 * chain and collect declared-only members at each level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using Telmetra.StarDynasties.Engine;

namespace Telmetra.StarDynasties.Engine.Reflection {
    internal static class ReflectionHelper {
        /// <summary>
        /// Open generic definition found by its name "SetFieldNull". If that method were renamed,
        /// GetMethod would return null and GetSetFieldDefaultDelegate would fail.
        /// </summary>
        private static readonly MethodInfo SetFieldNullMethod;
        /// <summary>
        /// AppendAllTypesThatImplement scans this list directly. Outside callers only see the
        /// read-only wrapper below.
        /// </summary>
        private static readonly List<Type> _AllTypesInCurrentDomain;
        public static IList<Type> AllTypesInCurrentDomain { get; private set; }

        /// <summary>
        /// Runs once, before the first use of the class. Assemblies loaded after that are absent
        /// from the type list. If any assembly's GetTypes throws, the class cannot be used and the
        /// failure surfaces as a TypeInitializationException.
        /// </summary>
        static ReflectionHelper() {
            SetFieldNullMethod = typeof(ReflectionHelper).GetMethod("SetFieldNull", BindingFlags.Static | BindingFlags.NonPublic);
            ReflectionHelper.FasterCreateInstanceMap = new Dictionary<Type, FasterCreateInstance>();
            ReflectionHelper.GetFieldDelegateCache = new Dictionary<FieldInfo, Func<object, object>>();

            ReflectionHelper._AllTypesInCurrentDomain = new List<Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                foreach (Type type in assembly.GetTypes()) {
                    ReflectionHelper._AllTypesInCurrentDomain.Add(type);
                }
            }
            AllTypesInCurrentDomain = ReflectionHelper._AllTypesInCurrentDomain.AsReadOnly();
        }

        [Obfuscation(Exclude = true)]
        private static void SetFieldNull<T>(ref T field) {
            // Taking the field by ref lets the compiled call from GetSetFieldDefaultDelegate write
            // default(T) into the field of a reference-type target. That means null for references
            // and zero for numbers.
            field = default(T);
        }


        private static readonly Dictionary<Type, FasterCreateInstance> FasterCreateInstanceMap;
        /// <summary>
        /// Builds the FasterCreateInstance for a type on its first request and reuses it for every
        /// later call with that type.
        /// </summary>
        public static object CreateInstance(Type type) {
            FasterCreateInstance faster;
            if (!ReflectionHelper.FasterCreateInstanceMap.TryGetValue(type, out faster)) {
                faster = new FasterCreateInstance(type);
                ReflectionHelper.FasterCreateInstanceMap[type] = faster;
            }
            return faster.CreateInstance();
        }

        
        /// <summary>
        /// Each enumeration re-scans all assemblies instead of the cached list. IsSubclassOf
        /// matches classes derived from T but not T itself, and an interface T matches nothing.
        /// </summary>
        [Obsolete("This is inefficient and generates garbage, use AppendAllTypesThatImplement<T> instead")]
        public static IEnumerable<Type> GetAllTypesThatImplement<T>() {
            return (from assembly in AppDomain.CurrentDomain.GetAssemblies()
                    from type in assembly.GetTypes()
                    where type.IsSubclassOf(typeof(T))
                    select type);
        }

        /// <summary>
        /// Filters the snapshot taken at type initialization. It appends without clearing, so
        /// calling it twice on one list duplicates the matches.
        /// </summary>
        public static void AppendAllTypesThatImplement<T>(IList<Type> typeList) {
            Type templateType = typeof(T);
            for (int i = 0; i < ReflectionHelper._AllTypesInCurrentDomain.Count; i++) {
                if (_AllTypesInCurrentDomain[i].IsSubclassOf(templateType)) {
                    typeList.Add(_AllTypesInCurrentDomain[i]);
                }
            }
        }

        /// <summary>
        /// DeclaredOnly keeps inherited fields from being listed again at each level. For class B :
        /// A, B's fields come first, then A's, and recursion stops when BaseType is null. Private
        /// base fields are included because each level is queried on its own.
        /// </summary>
        public static void AppendAllInstanceFields(Type t, IList<FieldInfo> fieldInfoList) {
            if (t != null) {
                var allFields = t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                for (int i = 0; i < allFields.Length; i++) {
                    fieldInfoList.Add(allFields[i]);
                }

                AppendAllInstanceFields(t.BaseType, fieldInfoList);
            }
        }

        /// <summary>
        /// Every GetFields call along the base chain happens immediately, because the recursive
        /// call is an argument to Concat. Only the concatenation of the arrays is deferred until
        /// the result is enumerated.
        /// </summary>
        public static IEnumerable<FieldInfo> GetAllInstanceFields(Type t) {
            if (t == null) {
                return Enumerable.Empty<FieldInfo>();
            }
            else {
                var allFields = t.GetFields(
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | 
                    BindingFlags.DeclaredOnly);
                return allFields.Concat(GetAllInstanceFields(t.BaseType));
            }
        }

        /// <summary>
        /// Same base-chain walk as AppendAllInstanceFields, so a derived type's properties precede
        /// those of its bases.
        /// </summary>
        public static void AppendAllInstanceProperties(Type t, IList<PropertyInfo> propertyInfoList) {
            if (t != null) {
                PropertyInfo[] allProperties = t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                for (int i = 0; i < allProperties.Length; i++) {
                    propertyInfoList.Add(allProperties[i]);
                }

                AppendAllInstanceProperties(t.BaseType, propertyInfoList);
            }
        }

        /// <summary>
        /// Like GetAllInstanceFields: the arrays for every level are fetched eagerly and joined
        /// lazily.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetAllInstanceProperties(Type t) {
            if (t == null) {
                return Enumerable.Empty<PropertyInfo>();
            }
            else {
                var allProperties = t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                return allProperties.Concat(GetAllInstanceProperties(t.BaseType));
            }
        }

        private static readonly Dictionary<FieldInfo, Func<object, object>> GetFieldDelegateCache;
        /// <summary>
        /// Compiles a getter once per FieldInfo. The final TypeAs to object boxes value-type
        /// fields, so an int field holding 5 comes back as a boxed 5.
        /// </summary>
        public static Func<object, object> GetFieldDelegate(FieldInfo field) {
            Func<object, object> getDelegate;
            if (!ReflectionHelper.GetFieldDelegateCache.TryGetValue(field, out getDelegate)) {
                ParameterExpression instance = Expression.Parameter(typeof(object), "instance");
                // For reference types, TypeAs yields null for an instance of the wrong type, so the
                // field read then throws NullReferenceException instead of InvalidCastException.
                getDelegate = Expression.Lambda<Func<object, object>>(
                    Expression.TypeAs(
                        Expression.Field(
                            field.DeclaringType.IsValueType ?
                                Expression.Convert(instance, field.DeclaringType) :
                                Expression.TypeAs(instance, field.DeclaringType),
                            field),
                    typeof(object)),
                    instance).Compile();
                ReflectionHelper.GetFieldDelegateCache[field] = getDelegate;
            }
            return getDelegate;
        }

        /// <summary>
        /// Compiled anew on each call. GetSetMethod(true) also finds non-public setters. A property
        /// with no setter, or whose type cannot hold null such as int, makes Expression.Call or
        /// Expression.Constant throw here instead of when the delegate runs.
        /// </summary>
        public static Action<object> GetSetPropertyNullDelegate(PropertyInfo property) {
            ParameterExpression instance = Expression.Parameter(typeof(object), "instance");
            UnaryExpression instanceConvert = property.DeclaringType.IsValueType ?
                Expression.Convert(instance, property.DeclaringType) :
                Expression.TypeAs(instance, property.DeclaringType);

            ConstantExpression valueOfNull = Expression.Constant(null, property.PropertyType);
            return Expression.Lambda<Action<object>>(Expression.Call(instanceConvert, property.GetSetMethod(true), valueOfNull), instance).Compile();
        }

        /// <summary>
        /// Compiles a delegate that passes the field by reference to SetFieldNull&lt;T&gt;, with T
        /// closed over the field's type.
        /// </summary>
        public static Action<object> GetSetFieldDefaultDelegate(FieldInfo field) {
            ParameterExpression instance = Expression.Parameter(typeof(object), "instance");
            MemberExpression fieldExpression = Expression.Field(
                field.DeclaringType.IsValueType ? 
                    Expression.Convert(instance, field.DeclaringType) : 
                    Expression.TypeAs(instance, field.DeclaringType), 
                field
            );
            // Closing the definition over the field type lets one generic helper reset fields of
            // any type.
            MethodInfo setFieldNullMethod = ReflectionHelper.SetFieldNullMethod.MakeGenericMethod(field.FieldType);
            return Expression.Lambda<Action<object>>(Expression.Call(null, setFieldNullMethod, fieldExpression), instance).Compile();
        }

        /// <summary>
        /// The method is called on the cast target with no arguments, so it must take no parameters
        /// or Expression.Call throws.
        /// </summary>
        public static Action<object> GetMethodDelegate(MethodInfo method) {
            ParameterExpression instance = Expression.Parameter(typeof(object), "instance");
            return Expression.Lambda<Action<object>>(
                Expression.Call(
                    method.DeclaringType.IsValueType ?
                        Expression.Convert(instance, method.DeclaringType) :
                        Expression.TypeAs(instance, method.DeclaringType), 
                    method), 
                instance).Compile();
        }
        /// <summary>
        /// Expects a static method with exactly one parameter. The object is passed through TypeAs
        /// to that parameter's type, so a non-nullable value-type parameter makes expression
        /// construction throw.
        /// </summary>
        public static Action<object> GetStaticGenericMethodDelegate(MethodInfo method) {
            ParameterInfo[] parameters = method.GetParameters();
            ParameterExpression instance = Expression.Parameter(typeof(object), "instance");
            UnaryExpression instanceConvert = Expression.TypeAs(
                instance,
                parameters[0].ParameterType
            );
            return Expression.Lambda<Action<object>>(Expression.Call(method, instanceConvert), instance).Compile();
        }
        /// <summary>
        /// Reads the property from the cast target and passes its value as the single argument of
        /// the static method.
        /// </summary>
        public static Action<object> GetMethodOnPropertyDelegate(PropertyInfo property, MethodInfo method) {
            if (method == null) {
                throw new ArgumentNullException("method");
            }
            ParameterExpression instance = Expression.Parameter(typeof(object), "instance");
            MemberExpression propertyExpression = Expression.Property(
                property.DeclaringType.IsValueType ?
                    Expression.Convert(instance, property.DeclaringType) :
                    Expression.TypeAs(instance, property.DeclaringType),
                property);
            return Expression.Lambda<Action<object>>(
                Expression.Call(null, method, propertyExpression), 
                instance).Compile();
        }

        /// <summary>
        /// Same as GetMethodOnPropertyDelegate but reads a field, whose type must match the
        /// method's parameter.
        /// </summary>
        public static Action<object> GetMethodOnFieldDelegate(FieldInfo field, MethodInfo method) {
            if (method == null) {
                throw new ArgumentNullException("method");
            }
            ParameterExpression instance = Expression.Parameter(typeof(object), "instance");
            MemberExpression fieldExpression = Expression.Field(
                field.DeclaringType.IsValueType ?
                    Expression.Convert(instance, field.DeclaringType) :
                    Expression.TypeAs(instance, field.DeclaringType),
                field);
            return Expression.Lambda<Action<object>>(
                Expression.Call(null, method, fieldExpression),
                instance).Compile();
        }

        /// <summary>
        /// The generic method definition is closed with genericArguments before the call expression
        /// is built. The arguments must satisfy its constraints, or MakeGenericMethod throws.
        /// </summary>
        public static Action<object> GetGenericMethodOnPropertyDelegate(PropertyInfo property, MethodInfo method, params Type[] genericArguments) {
            if (method == null) {
                throw new ArgumentNullException("method");
            }
            ParameterExpression instance = Expression.Parameter(typeof(object), "instance");
            MemberExpression propertyExpression = Expression.Property(
                property.DeclaringType.IsValueType ? 
                    Expression.Convert(instance, property.DeclaringType) : 
                    Expression.TypeAs(instance, property.DeclaringType), 
                property);
            MethodInfo genericMethod = method.MakeGenericMethod(genericArguments);
            return Expression.Lambda<Action<object>>(Expression.Call(null, genericMethod, propertyExpression), instance).Compile();
        }

        /// <summary>
        /// Field counterpart of GetGenericMethodOnPropertyDelegate: it closes the generic method,
        /// then calls it statically with the field value.
        /// </summary>
        public static Action<object> GetGenericMethodOnFieldDelegate(FieldInfo field, MethodInfo method, params Type[] genericArguments) {
            if (method == null) {
                throw new ArgumentNullException("method");
            }
            ParameterExpression instance = Expression.Parameter(typeof(object), "instance");
            MemberExpression fieldExpression = Expression.Field(
                field.DeclaringType.IsValueType ?
                    Expression.Convert(instance, field.DeclaringType) :
                    Expression.TypeAs(instance, field.DeclaringType), 
                field);
            // The number of genericArguments must equal the method's generic parameter count, or
            // MakeGenericMethod throws ArgumentException.
            MethodInfo genericMethod = method.MakeGenericMethod(genericArguments);
            return Expression.Lambda<Action<object>>(
                Expression.Call(null, genericMethod, fieldExpression),
                instance).Compile();
        }
    }
}
