/*
 * Keeps a registry of blueprints sorted by display name, from which story child nodes are created
 * by display name, by stored name or as a default. Each blueprint has a primary name, alternate
 * names, a display name and a creation delegate. The constructor can scan the assembly for
 * concrete T types with parameterless constructors and register each under its type name.
 * AddWrapperBlueprints scans in a similar way for another base type and wraps each instance in a
 * T. Display names of blueprints not hidden from the editor are kept in a separate sorted list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Reflection;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    internal class StoryChildNodeFactory<T>
        : IStoryChildNodeFactory
        where T : class, IStoryNode
    {
        /// <summary>
        /// Compares by ReadableName, so sorting BlueprintList puts it in display-name order.
        /// </summary>
        private class Blueprint
            : IComparable<Blueprint>
        {
            /// <summary>
            /// The first entry of NameList is the primary name, and later entries are alternate
            /// names that are also accepted when a stored name is looked up.
            /// </summary>
            public string Name { get { return NameList[0]; } }
            public List<string> NameList;
            public string ReadableName;
            public Func<T> CreateInstance;
            public bool HideFromEditor;

            public int CompareTo(Blueprint other)
            {
                if (other == null)
                    return 1;
                return ReadableName.CompareTo(other.ReadableName);
            }
        }

        #region Methods
        /// <summary>
        /// Reads only a HideFromEditor attribute declared on the type itself, because inherit is
        /// false. No attribute means visible, an empty type list hides the type for every base
        /// type, and otherwise it is hidden only for the listed base types.
        /// </summary>
        public static bool IsHideFromEditorFor(Type type, Type baseType)
        {
            var fromEditorAttribute = type.GetCustomAttributes(typeof(HideFromEditor), false).FirstOrDefault() as HideFromEditor;
            if (fromEditorAttribute == null)
                return false;
            if (fromEditorAttribute.AsTypeList.Count == 0)
                return true;
            return fromEditorAttribute.AsTypeList.Contains(baseType);
        }
        #endregion

        #region Inheritance
        #region IStoryChildNodeFactory Implementation

        public StoryNode CreateInstanceFromReadableName(string readableName)
        {
            Blueprint blueprint = BlueprintList.FirstOrDefault(b => b.ReadableName == readableName);
            if (blueprint == null)
                return null;
            // The as-cast gives null if the created instance is not a StoryNode.
            return blueprint.CreateInstance() as StoryNode;
        }

        public StoryNode CreateInstanceFromBlueprintName(string blueprintName)
        {
            // Primary names are searched before alternates, so a name that is one blueprint's
            // primary name and another's alternate resolves to the first blueprint.
            Blueprint blueprint = BlueprintList.FirstOrDefault(b => b.Name == blueprintName);
            if (blueprint == null)
                blueprint = BlueprintList.FirstOrDefault(b => b.NameList.Contains(blueprintName));
            if (blueprint == null)
                return null;
            return blueprint.CreateInstance() as StoryNode;
        }

        public StoryNode CreateDefaultInstance()
        {
			if (DefaultBlueprint == null)
				return null;
			
            return DefaultBlueprint.CreateInstance() as StoryNode;
        }

        public IList<string> ReadableNameList
        {
            get { return _ReadableNameList.AsReadOnlyReuse(); }
        }

        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Default blueprints are added before the name is resolved, because SetDefaultBlueprint
        /// can only find registered blueprints. If the name matches none, DefaultBlueprint ends up
        /// null.
        /// </summary>
        public StoryChildNodeFactory(bool addDefaultBlueprints, string defaultBlueprintName, params Type[] excludeDerivedFrom)
        {
            if (addDefaultBlueprints)
                AddDefaultBlueprints(excludeDerivedFrom);
            if (defaultBlueprintName != null)
                SetDefaultBlueprint(defaultBlueprintName);
        }

        public StoryChildNodeFactory(bool addDefaultBlueprints = true, params Type[] excludeDerivedFrom)
			: this(addDefaultBlueprints, null, excludeDerivedFrom)
        {
        }
        /// <summary>
        /// Static in a generic class, so each closed StoryChildNodeFactory&lt;T&gt; reads its own
        /// list of every type in this assembly once.
        /// </summary>
        private static List<Type> AssemblyTypeList = typeof(StoryChildNodeFactory<>).Assembly.GetTypes().ToList();

        private Blueprint DefaultBlueprint;
        private List<Blueprint> BlueprintList = new List<Blueprint>();
        /// <summary>
        /// Display names of blueprints not hidden from the editor, kept sorted and exposed through
        /// ReadableNameList.
        /// </summary>
        private XList<string> _ReadableNameList = new XList<string>();

        public void SetDefaultBlueprint(string blueprintName)
        {
            DefaultBlueprint = BlueprintList.FirstOrDefault(b => b.Name == blueprintName);
            if (DefaultBlueprint == null)
                DefaultBlueprint = BlueprintList.FirstOrDefault(b => b.NameList.Contains(blueprintName));
        }

        public void AddBlueprint(string name, string readableName, Func<T> createInstance, bool hideFromEditor = false, params string[] alternateNames)
        {
            // Uniqueness is checked only against primary names and display names, so an alternate
            // name may repeat another blueprint's name.
            if (BlueprintList.Any(b => b.Name == name))
                throw new Exception("Blueprint name is not unique");
            if (BlueprintList.Any(b => b.ReadableName == readableName))
                throw new Exception("Blueprint readable name is not unique");
            Blueprint blueprint = new Blueprint()
            {
                NameList = new List<string>() { name },
                ReadableName = readableName,
                CreateInstance = createInstance,
                HideFromEditor = hideFromEditor,
            };
            blueprint.NameList.AddRange(alternateNames);

            BlueprintList.Add(blueprint);
            // Re-sorting after each addition keeps display-name order, so when alternates overlap,
            // the blueprint with the earlier display name wins lookups.
            BlueprintList.Sort();
            // The first blueprint registered stays the default until SetDefaultBlueprint replaces
            // it.
            if (DefaultBlueprint == null)
                DefaultBlueprint = blueprint;
            if (!blueprint.HideFromEditor)
            {
                _ReadableNameList.Add(readableName);
                _ReadableNameList.Sort();
            }
        }
        /// <summary>
        /// Matches primary names only and leaves DefaultBlueprint as it was. The --i step
        /// compensates for the shift after RemoveAt, so the following entry is not skipped.
        /// </summary>
        public void RemoveBlueprint(string name)
        {
            for (int i = 0; i < BlueprintList.Count; ++i)
            {
                if (BlueprintList[i].Name == name)
                {
                    _ReadableNameList.Remove(BlueprintList[i].ReadableName);
                    BlueprintList.RemoveAt(i);
                    --i;
                }
            }
        }

        public void AddWrapperBlueprints<TBaseType>(
            Func<Type, string> getBlueprintName,
            Func<Type, string> getReadableName,
            Func<TBaseType, T> getWrapper
            )
            where TBaseType : class, IStoryNode
        {
            var t = typeof(TBaseType);
            // Skips collection node types, abstract types, interfaces and types hidden for
            // TBaseType. Unlike AddDefaultBlueprints, this scan does not check for a parameterless
            // constructor.
            foreach (Type derivedType in AssemblyTypeList
                .Where(
                    type => t.IsAssignableFrom(type)
                        && !typeof(IEditorCollectionNode).IsAssignableFrom(type)
                        && !type.IsAbstract
                        && !type.IsInterface
                        && !IsHideFromEditorFor(type, t)
                       )
                )
            {
                // Each call creates a new instance of the derived type and passes it to
                // getWrapper, which returns the T that is actually stored.
                Func<T> getBase = () =>
                    {
                        TBaseType unwrappedNode = ReflectionHelper.CreateInstance(derivedType) as TBaseType;
                        T node = getWrapper(unwrappedNode);
                        return node;
                    };
                // Wrapper blueprints are always listed in the editor, and AddBlueprint throws if a
                // derived type's name or display name is already taken.
                this.AddBlueprint(getBlueprintName(derivedType), getReadableName(derivedType), getBase, false);
            }
        }

        private void AddDefaultBlueprints(Type[] excludeDerivedFrom)
        {
            // An empty excludeDerivedFrom excludes nothing; otherwise any type assignable to one
            // of the listed types is skipped.
            foreach (Type type in AssemblyTypeList.Where(
                type => typeof(T).IsAssignableFrom(type)
                    && (excludeDerivedFrom.Length == 0 || !excludeDerivedFrom.Any(t => t.IsAssignableFrom(type)))
                    && !type.IsAbstract
                    && !type.IsInterface
                    && type.GetConstructor(Type.EmptyTypes) != null
                ))
            {
                // Types hidden for T are still registered and can be created by name; they are
                // only left out of ReadableNameList.
                AddBlueprint(type.Name, CreatorHelper.GetReadableName(type, typeof(T)), () => ReflectionHelper.CreateInstance(type) as T, IsHideFromEditorFor(type, typeof(T)));
            }
        }
        #endregion
    }
}
