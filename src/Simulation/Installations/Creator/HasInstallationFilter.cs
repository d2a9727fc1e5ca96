/*
 * A star-system filter that passes when the system holds an installation with the entered
 * blueprint ID, optionally requiring that installation to be in the selected state.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator
{
	internal class HasInstallationFilter : ComplexFilter<StarSystem>
	{
		private readonly StoryStringNode IDNode;

		private readonly StoryNullableEnumSelectionNode<InstallationState> StateSelector;

		public HasInstallationFilter()
			: base(null)
		{
			AddFixedChild(IDNode = new StoryStringNode(StringPropertySize.Small, false, "Installation ID"));
			AddFixedChild(StateSelector = new StoryNullableEnumSelectionNode<InstallationState>(null));
		}

		/// <summary>
		/// Fails when the system has no installations component or no installation with the ID.
		/// With no state selected, any state passes; otherwise the states must match, so selecting
		/// Functional rejects an installation in disrepair.
		/// </summary>
		public override bool PassesFilter(StarSystem starSystem)
		{
			StarInstallations starInstallations = starSystem.Get<StarInstallations>();
			if (starInstallations != null)
			{
				Installation installation = starInstallations.GetInstallation(IDNode.GetValue());
				if (installation != null)
				{
					if (StateSelector.GetSelectedItem().HasValue)
					{
						return StateSelector.GetSelectedItem().Value == installation.State;
					}
					return true;
				}
				return false;
			}
			return false;
		}

		public override string GetDescriptionScript()
		{
			return Parameters.GetString("Prediction.Filter.HasInstallation");
		}
	}
}
