/*
 * Provides the base for approval map modes, turning one character's approval of another into a
 * translucent tint. The relationships domain is fetched once at construction and reused by
 * subclasses.
 */
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.MapModes
{
	internal abstract class ApprovalMapMode : DefaultMapMode
	{
		/// <summary>
		/// Every approval tint is drawn at 25 percent opacity.
		/// </summary>
		protected const float Alpha = 0.25f;
		/// <summary>
		/// Floor for each channel and the fixed blue component.
		/// </summary>
		protected const float NeutralBrightness = 0.2f;
		protected static readonly RGBColor UnawareColor = RGBColors.Transparent;

		/// <summary>
		/// Looked up once in the constructor; subclasses read it in their tooltips.
		/// </summary>
		protected readonly RelationshipsDom RelationshipsDom;

		public ApprovalMapMode(Game game, IImage icon, LazyText tooltip, bool showStates = true, bool showCapital = true) : base(game, icon, tooltip, showStates, showCapital)
		{
			RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
		}

		protected RGBColor FromApproval(Character character, Character targetCharacter)
		{
			// All five conditions must hold: both characters present and visible, and the first
			// aware of the second. Otherwise the tint is transparent.
			if (character != null && targetCharacter != null && character.IsVisible() && targetCharacter.IsVisible() && character.IsAwareOf(targetCharacter))
			{
				var approval = RelationshipsDom.GetApprovalTowards(character, targetCharacter);
				// Negative approval leans red: -0.5 gives (0.7, 0.3, 0.2). Zero takes the other
				// branch and gives neutral grey (0.2, 0.2, 0.2).
				if (approval < 0)
					return new RGBColor(-approval+NeutralBrightness, -approval*NeutralBrightness+NeutralBrightness, NeutralBrightness, Alpha);
				else
					return new RGBColor(approval * NeutralBrightness + NeutralBrightness, approval + NeutralBrightness, NeutralBrightness, Alpha);
			}
			else
				return UnawareColor;
		}
	}
}
