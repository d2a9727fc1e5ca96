/*
 * A story node naming one non-abstract Tutorial type. As text it is stored by short type name and,
 * when loaded, found again by searching this assembly's types. Its blueprint name matches the one
 * the factory registers for the same type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;

namespace Telmetra.StarDynasties.Engine.Creator.Story.TutorialDependency
{
    internal class TutorialDependencyNode : StoryNode
    {
        public Type TutorialType { get; private set; }

        /// <summary>
        /// The assembly's type list is read once, when the class is first used, and reused for
        /// every lookup.
        /// </summary>
        private static List<Type> AssemblyTypeList = typeof(TutorialDependencyNode).Assembly.GetTypes().ToList();

        public TutorialDependencyNode(Type derivedType)
            : base(GetReadableName(derivedType))
        {
            // "TutorialDependency|" plus the short type name, the same key the factory registers.
            this.Serialization.BlueprintName = GetBlueprintName(derivedType);
            this.TutorialType = derivedType;
        }

        public static string GetReadableName(Type type)
        {
            return CreatorHelper.GetReadableName(type);
        }

        public static string GetBlueprintName(Type type)
        {
            return "TutorialDependency" + "|" + type.Name;
        }

        protected override string GetValueAsText()
        {
            // Only the short name is saved, without the namespace.
            return this.TutorialType.Name;
        }

        protected override void SetValueFromText(string value)
        {
            // Matches by short name among non-abstract Tutorial types. First throws
            // InvalidOperationException when nothing matches, and two types sharing a short name
            // resolve to whichever GetTypes lists first.
            this.TutorialType = AssemblyTypeList.Where(type => typeof(Tutorial).IsAssignableFrom(type) && !type.IsAbstract && type.Name == value).First();
        }
    }
}
