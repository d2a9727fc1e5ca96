/*
 * Scores a negotiation by the standing relationship between the evaluating character and a target,
 * without any change in happiness. AddToRelationshipWith stores target and multiplier on this
 * instance before adding it, and GetValue reads them later. A second add from the same instance
 * overwrites the values for both entries.
 */
using System.Collections.Generic;
using System.Linq;

using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.Negotiation
{
	internal class NonDeltaRelationshipUtilityFactor : UtilityFactor
	{
		/// <summary>
		/// Base scale applied before the per-use multiplier.
		/// </summary>
		private const float BaseMultiplier = 50;

		private readonly RelationshipsDom RelationshipsDom;
		private readonly KinshipDom KinshipDom;

		private Character TargetCharacter;
		private float Multiplier;

		public NonDeltaRelationshipUtilityFactor(Game game) : base(game, null)
		{
			RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
			KinshipDom = Game.Domains.Get<KinshipDom>();
		}

		public override void AppendName(Character character, LazyText text, TextContext context)
		{
			text.Append("Relationship with ", TargetCharacter);
		}

		public override float GetValue(Character character)
		{
			// Own adjusted approval counts fully, the target's approval back counts a quarter, and
			// kinship counts a half. With 0.4, 0.8 and 0: (0.4 + 0.2 + 0) × 50 × 1 = 30.
			return (RelationshipsDom.GetAdjApprovalTowards(character, TargetCharacter) + (RelationshipsDom.GetApprovalTowards(TargetCharacter, character) * 0.25f) + (KinshipDom.CalculateKinshipFactorMasked(character, TargetCharacter) * 0.5f)) * BaseMultiplier * Multiplier;
		}

		public void AddToRelationshipWith(IList<IUtilityFactor> factorList, Character targetCharacter, float multiplier = 1)
		{
			TargetCharacter = targetCharacter;
			Multiplier = multiplier;
			factorList.Add(this);
		}
	}
}
