/*
 * Registers one creatable TutorialDependencyNode for each non-abstract Tutorial type in this
 * assembly. The type list is read once, at class initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;

namespace Telmetra.StarDynasties.Engine.Creator.Story.TutorialDependency
{
    internal class TutorialDependencyNodeFactory : StoryChildNodeFactory<TutorialDependencyNode>
    {
        private static List<Type> AssemblyTypeList = typeof(TutorialDependencyNodeFactory).Assembly.GetTypes().ToList();

        public TutorialDependencyNodeFactory()
            : base(true)
        {
            // Since C# 5 the foreach variable is new on each iteration, so each lambda builds a
            // node for its own tutorial type.
            foreach (Type derivedType in AssemblyTypeList.Where(type => typeof(Tutorial).IsAssignableFrom(type) && !type.IsAbstract)) { this.AddBlueprint(TutorialDependencyNode.GetBlueprintName(derivedType), TutorialDependencyNode.GetReadableName(derivedType), () => new TutorialDependencyNode(derivedType), false); }
        }
    }
}
