using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	/// <summary>
	/// A container node so that we can be certain that one and only one panel type for the choice 
	/// event node is chosen
	/// </summary>
	class SuggestedPanelNode : StoryNode
	{
		/// <summary>
		/// The assembly's types are loaded once, when the class is first used.
		/// </summary>
		private static List<Type> AssemblyTypeList = typeof(SuggestedPanelNode).Assembly.GetTypes().ToList();

		public static string GetReadableName(Type type)
		{
			return CreatorHelper.GetReadableName(type);
		}

		public static string GetBlueprintName(Type type)
		{
			// The blueprint name is keyed by the short type name, so two panel types with the same
			// name in different namespaces would collide.
			return "SuggestedPanel|" + type.Name;
		}

		public Type PanelType { get; private set; }

		public SuggestedPanelNode(Type derivedType)
			: base(GetReadableName(derivedType))
		{
			PanelType = derivedType;
			Serialization.BlueprintName = GetBlueprintName(derivedType);
		}
	}
}
