/*
 * A numeric star-system property that counts the system's installations, either all of them or
 * only those in the selected state.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator
{
	internal class InstallationsProperty : NumericProperty<StarSystem>
	{
		private readonly StoryNullableEnumSelectionNode<InstallationState> State;

		public InstallationsProperty()
			: base(null, null, 0f, 20f)
		{
			AddFixedChild(State = new StoryNullableEnumSelectionNode<InstallationState>(null));
		}

		/// <summary>
		/// Yields 0 for a system without the installations component. An empty state selection
		/// counts every installation: 6 installations with 4 functional give 6, or 4 when
		/// Functional is selected.
		/// </summary>
		public override float GetValue(StarSystem starSystem)
		{
			StarInstallations starInstallations = starSystem.Get<StarInstallations>();
			if (starInstallations == null)
			{
				return 0f;
			}
			if (!State.GetSelectedItem().HasValue)
			{
				return starInstallations.NumInstallations;
			}
			return starInstallations.GetNumInstallations(State.GetSelectedItem().Value);
		}

		public override string GetDescriptionScript()
		{
			return Parameters.GetString("Prediction.Property.Installations");
		}
	}
}
