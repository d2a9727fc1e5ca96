/*
 * Finds every concrete type in this assembly assignable to T and maps between three naming
 * schemes: editor display names, serialization names used in saved files, and the types
 * themselves. The list is built lazily on first use by ConfirmInitialized. That method checks that
 * preferred serialization names are distinct and, unless told to ignore it, that every type has a
 * parameterless constructor. Editor-facing lookups go by display name and skip hidden types, while
 * serialization lookups cover all types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Telmetra.StarDynasties.Engine.Reflection;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator
{
    class NodeTypeList<T> where T : class
    {
        /// <summary>
        /// Static in a generic class, so each closed NodeTypeList&lt;T&gt; holds its own copy of
        /// the assembly's type list, filled once per closed type.
        /// </summary>
        static List<Type> AssemblyTypeList = typeof(NodeTypeList<>).Assembly.GetTypes().ToList();

        protected class TypeData
        {
            public readonly Type Type;
            public readonly string DisplayName;
            private readonly List<string> SerializationNameList;
            public readonly bool HideFromEditor;

            /// <summary>
            /// The first name wins: the explicit names passed to the constructor if there are any,
            /// otherwise the short type name; names from the attribute come last.
            /// </summary>
            public string PreferredSerializationName { get { return SerializationNameList[0]; } }
            public IEnumerable<string> SerializationNames { get { return SerializationNameList; } }

            public TypeData(Type type, string displayName, bool hideFromEditor,
                params string[] additionalSerializationNames)
            {
                Type = type;
                DisplayName = displayName;
                HideFromEditor = hideFromEditor;

                if (Obfuscation.ObfuscationHelper.WillBeObfuscated(type))
                {
                    throw new Exception(type.Name + " is an obfuscated type");
                }

                // The order sets priority: constructor names, then Name, then FullName, then
                // AdditionalSerializationTypeNames entries, so saved files that use a full name or
                // a listed alternative still resolve.
                SerializationNameList = new List<string>();
                SerializationNameList.AddRange(additionalSerializationNames);
                SerializationNameList.Add(type.Name);
                SerializationNameList.Add(type.FullName);

                foreach (AdditionalSerializationTypeNames attr in Type.GetCustomAttributes(typeof(AdditionalSerializationTypeNames), false))
                {
                    SerializationNameList.AddRange(attr.SerializationTypeNameList);
                }
            }
        }
        bool IsInitialized;
        bool IgnoreTypesWithNoDefaultConstructor;
        List<TypeData> TypeDataList;
        List<Type> EditorTypeList;
        XList<string> _EditorTypeNameList;

        /// <summary>
        /// A type is hidden if it has HideFromEditor with no types, or with baseType among them;
        /// the attribute is not looked up on base classes here (false).
        /// </summary>
        protected static bool IsHideFromEditoryFor(Type type, Type baseType)
        {
            HideFromEditor hideData = type.GetCustomAttributes(typeof(HideFromEditor), false).FirstOrDefault() as HideFromEditor;
            if (hideData == null)
            {
                return false;
            }

            if (hideData.AsTypeList.Count == 0)
            {
                return true;
            }

            return hideData.AsTypeList.Contains(baseType);
        }

        public IList<string> NameList
        {
            get
            {
                ConfirmInitialized();
                return _EditorTypeNameList.AsReadOnlyReuse();
            }
        }

        public NodeTypeList(bool ignoreTypesWithNoDefaultConstructor = false)
        {
            IgnoreTypesWithNoDefaultConstructor = ignoreTypesWithNoDefaultConstructor;
        }

        void ConfirmInitialized()
        {
            if (!IsInitialized)
            {
                TypeDataList = GetTypeData();

                // Only preferred names are checked for clashes; if other names overlap, lookups
                // return the first type in list order.
                if (TypeDataList.Select(d => d.PreferredSerializationName).Distinct().Count()
                    < TypeDataList.Count)
                {
                    throw new Exception("Type conflict for " + typeof(T).Name + ": two derived types have the same preferred serialization name");
                }

                if (!IgnoreTypesWithNoDefaultConstructor)
                {
                    var missingEmptyConstructors
                    = TypeDataList.Where(d => d.Type.GetConstructor(Type.EmptyTypes) == null)
                    .Select(d => d.Type.Name);
                    if (missingEmptyConstructors.Any())
                    {
                        throw new Exception("Cannot correctly handle " + missingEmptyConstructors.ToList().CreateSeriesSentencePart()
                            + " because " + (missingEmptyConstructors.Count() == 1 ? @"that class has" : "those classes have") + " no default constructor");
                    }
                }

                // Array.Sort with a key array and an items array reorders the types in step with
                // the sorted names, so index i of NameList and of EditorTypeList refers to the
                // same type. Names Ship and Audio with types S and A become Audio and Ship with A
                // and S.
                var typeArr = TypeDataList.Where(d => d.HideFromEditor == false).Select(d => d.Type).ToArray();
                var nameArr = TypeDataList.Where(d => d.HideFromEditor == false).Select(d => d.DisplayName).ToArray();
                Array.Sort(nameArr, typeArr);

                EditorTypeList = typeArr.ToList();
                _EditorTypeNameList = new XList<string>(nameArr);

                IsInitialized = true;
            }
        }

        /// <summary>
        /// Subclasses may override this. The base version takes non-abstract, non-interface types
        /// assignable to T, naming each readably with T as the base for suffix filters.
        /// </summary>
        protected virtual List<TypeData> GetTypeData()
        {
            List<TypeData> typeDataList = new List<TypeData>();

            {
                var typeList = AssemblyTypeList;
                for (int i = 0; i < typeList.Count; i++)
                {
                    if (typeof(T).IsAssignableFrom(typeList[i])
                        && !typeList[i].IsAbstract && !typeList[i].IsInterface)
                    {
                        typeDataList.Add(
                            new TypeData(
                                typeList[i],
                                CreatorHelper.GetReadableName(typeList[i], typeof(T)),
                                IsHideFromEditoryFor(typeList[i], typeof(T))
                                ));
                    }
                }
            }

            return typeDataList;
        }

        public T GetInstance(string displayName)
        {
            ConfirmInitialized();

            // Hidden types are absent from the editor list, so they cannot be created by display
            // name.
            int index = _EditorTypeNameList.IndexOf(displayName);
            if (index != -1)
            {
                return Activator.CreateInstance(EditorTypeList[index]) as T;
            }

            return null;
        }

        public Type GetTypeFromSerializedName(string serializationTypeName)
        {
            ConfirmInitialized();

            var data = TypeDataList.FirstOrDefault(t => t.SerializationNames.Contains(serializationTypeName));
            if (data != null)
            {
                return data.Type;
            }

            // Falls back to a full-name search over the whole assembly, which still finds concrete
            // T types that an overriding GetTypeData left out.
            return AssemblyTypeList.Where(
                type => typeof(T).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface
                    && type.FullName == serializationTypeName)
                .FirstOrDefault();
        }

        public T GetInstanceFromSerializedName(string serializationTypeName)
        {
            var t = GetTypeFromSerializedName(serializationTypeName);
            if (t != null)
            {
                // Without a parameterless constructor the object is made uninitialized, so no
                // constructor or field initializer runs and all fields keep default values.
                return (t.GetConstructor(Type.EmptyTypes) == null)
                    ? FormatterServices.GetUninitializedObject(t) as T
                    : ReflectionHelper.CreateInstance(t) as T;
            }

            return null;
        }

        public string GetSerializationTypeName(object obj)
        {
            return GetSerializationTypeName(obj.GetType());
        }

        public string GetSerializationTypeName(Type type)
        {
            ConfirmInitialized();

            var typeData = TypeDataList.FirstOrDefault(t => t.Type == type);
            if (typeData == null)
            {
                // Returning the full name keeps the saved name resolvable through the fallback in
                // GetTypeFromSerializedName.
                return type.FullName; // Type is unknown, fall-through
            }

            return typeData.PreferredSerializationName;
        }

        /// <summary>
        /// Indexes into the sorted editor order, which is the same order as NameList.
        /// </summary>
        internal Type GetType(int index)
        {
            ConfirmInitialized();
            return EditorTypeList[index];
        }

        /// <summary>
        /// Unlike NameList this is not sorted, and exclusion is by exact type, so subclasses of an
        /// excluded type stay listed.
        /// </summary>
        public List<string> GetNamesWithExclusions(List<Type> excludedTypeList)
        {
            ConfirmInitialized();
            return TypeDataList.Where(d => !d.HideFromEditor && !excludedTypeList.Contains(d.Type))
                .Select(d => d.DisplayName).ToList();
        }
    }
}
