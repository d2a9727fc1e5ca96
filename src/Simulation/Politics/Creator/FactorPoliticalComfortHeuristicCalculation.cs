/*
 * Story calculation that scales the value of its child calculation by a factor taken from the
 * linked character's political comfort, the median approval from their own political base. Poor
 * comfort raises the result and good comfort lowers it, following a curve set by the six
 * constants. When no character is linked, the child value is returned unchanged.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Creator
{
	[UseReadableName("Heuristic - Transform by Political Comfort")]
	internal class FactorPoliticalComfortHeuristicCalculation : CalculationPicker
	{
		#region Constructors

		public FactorPoliticalComfortHeuristicCalculation()
		{
			Name = "Heuristic - Transform by Political Comfort";

			HelpInfo =
				@"This calculation will multiply the result of the given calculation based on
the political comfort of the character.  If their political comfort is good, 
the returned value is smaller.  If their political comfort is bad, the returned 
value is higher.";

			AddFixedChild(CharacterLink = new Link<Character>(null, false));
		}

		#endregion

		#region Public/Base Overrides

		protected override void OnRefsUpdated()
		{
			PoliticsDom = Game == null ? null : Game.Domains.Get<PoliticsDom>();
		}

		public override float GetValue()
		{
			Character character = CharacterLink.Get();

			// Without a character there is no comfort to measure, so the value is returned
			// unscaled.
			if (character == null)
			{
				return base.GetValue();
			}

			// The character is passed as both arguments, so this is the approval they receive from
			// their own base.
			float heuristic =
				PoliticsDom.PoliticalBase.GetMedianApprovalFromBaseOf(character, character);

			// Comfort values of -0.2, 0.2 and 0.6 give factors of 3, 1 and 0.25, clamped outside
			// that range. For example, comfort 0.4 lies halfway from 0.2 to 0.6 and gives 1 + 0.5
			// × (0.25 - 1) = 0.625, so a child value of 8 becomes 5.
			return base.GetValue() * ExtraMath.LinearMapClamp(heuristic, MinComfortDefault, MidComfortDefault,
				       MaxComfortDefault, ImpactAtMinDefault, ImpactAtMidDefault, ImpactAtMaxDefault);
		}

		#endregion

		#region Private Fields

		/// <summary>
		/// These six values are the comfort breakpoints and the factor applied at each one.
		/// </summary>
		public const float MinComfortDefault = -0.2f;
		public const float MidComfortDefault = 0.2f;
		public const float MaxComfortDefault = 0.6f;
		public const float ImpactAtMinDefault = 3f;
		public const float ImpactAtMidDefault = 1f;
		public const float ImpactAtMaxDefault = 0.25f;
		private Link<Character> CharacterLink;
		private PoliticsDom PoliticsDom;

		#endregion
	}
}
