/*
 * Scores a negotiation outcome by how much it hurts or helps another character, weighted by how
 * much the judging character approves of them. AddTo stores the target and happiness change on
 * this one instance and adds it to the list. AppendName and GetValue read those fields later, so
 * adding the same instance twice leaves both entries with the last values.
 */
using System.Collections.Generic;
using System.Linq;

using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.Negotiation
{
	internal class HurtsOrHelpsUtilityFactor : UtilityFactor
	{
		/// <summary>
		/// Scales the product into utility units.
		/// </summary>
		private const float Multiplier = 100;

		private readonly RelationshipsDom RelationshipsDom;

		private Character TargetCharacter;
		private float DeltaHappiness;

		public HurtsOrHelpsUtilityFactor(Game game) : base(game, null)
		{
			RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
		}

		public override void AppendName(Character character, LazyText text, TextContext context)
		{
			// A change of zero or below is labelled as hurting.
			if (DeltaHappiness > 0)
				text.Append("Helps ", TargetCharacter);
			else
				text.Append("Hurts ", TargetCharacter);
		}

		public override float GetValue(Character character)
		{
			// Uses the evaluating character's adjusted approval: a delta of 0.2 with approval 0.5
			// gives 0.2 × 0.5 × 100 = 10. Negative approval flips the sign, so hurting a disliked
			// target scores positive.
			return DeltaHappiness * RelationshipsDom.GetAdjApprovalTowards(character, TargetCharacter) * Multiplier;
		}

		public void AddTo(IList<IUtilityFactor> factorList, Character targetCharacter, float deltaHappiness)
		{
			TargetCharacter = targetCharacter;
			DeltaHappiness = deltaHappiness;
			factorList.Add(this);
		}

		public void AddTo(IList<IUtilityFactor> factorList, Character targetCharacter, string emotionName, float intensityMultiplier = 1)
		{
			// Turns a named emotion into a delta using its intensity times the multiplier.
			AddTo(factorList, targetCharacter, EventEmotion.GetIntensity(emotionName)*intensityMultiplier);
		}
	}
}
