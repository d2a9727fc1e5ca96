/*
 * Story property that exposes a character's political comfort: the median approval from their own
 * political base, in the declared range of -1 to 1.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Creator
{
	internal class PoliticalComfortHeuristicProperty : NumericProperty<Character>
	{
		#region Constructors

		public PoliticalComfortHeuristicProperty()
			: base(null, _helpInfo, -1f, 1f)
		{
		}

		#endregion

		#region Public/Base Overrides

		protected override void OnRefsUpdated()
		{
			// The politics domain is null while no game is set, and GetValue cannot be used until
			// a game is present.
			PoliticsDom = Game == null ? null : Game.Domains.Get<PoliticsDom>();
		}

		public override float GetValue(Character character)
		{
			// The character is passed as both arguments, so the base measured is the character's
			// own.
			return PoliticsDom.PoliticalBase.GetMedianApprovalFromBaseOf(character, character);
		}

		public override string GetDescriptionScript()
		{
			return "political comfort";
		}

		#endregion

		#region Private Fields

		private static string _helpInfo =
			@"This is an AI heuristic of how well liked a ruler/leader is by the most important 
characters in their own political sphere";

		private PoliticsDom PoliticsDom;

		#endregion
	}
}
