/*
 * Represents a pooled assignment in which a house member works each turn to make one secret harder
 * to discover. Get takes an instance from a pool and fills it in. OnRelease clears the secret and
 * domain reference before reuse, and Initialize re-resolves the domain because only the secret is
 * persisted. Each pre-tick rechecks whether the secret can still be covered up, then rolls against
 * the effectiveness; a success records a hidden event update and calls Secret.CoverUp, and the
 * work ends once the difficulty reaches Never. The nested utility scores the assignment for AI
 * from the head's general opinion, the secret's difficulty and its severity.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments
{
	internal class CoverUpAssignment : Assignment
	{
		/// <summary>
		/// Only the secret is saved; SecurityDom is resolved again in Initialize after loading.
		/// </summary>
		[PersistableField]
		private Secret Secret;
		private SecurityDom SecurityDom;

		/// <summary>
		/// Reuses a pooled instance or creates one through the delegate, and initializes the base
		/// fields before the secret and domain are set. The secret may be null, as when the
		/// assignee action ends with no choice made.
		/// </summary>
		public static CoverUpAssignment Get(Game game, CoverUpAssignmentFactory factory, House house, Secret secret)
		{
			var result = DisposablePooledObject.Get<CoverUpAssignment>(delegate()
			{
				return new CoverUpAssignment();
			}, 128);

			result.InitializeAssignment(game, "Security.CoverUpAssignment", factory, house);
			result.Secret = secret;
			result.SecurityDom = factory.Game.Domains.Get<SecurityDom>();

			return result;
		}

		private CoverUpAssignment() { }

		public override void Initialize(Game game)
		{
			base.Initialize(game);
			SecurityDom = Game.Domains.Get<SecurityDom>();
		}

		/// <summary>
		/// A base result that is not Valid is returned as is; only a Valid base result goes on to
		/// the secret check, which can write its reason into invalidReason.
		/// </summary>
		public override VisibleValidity IsValid(LazyText invalidReason)
		{
			VisibleValidity result = base.IsValid(invalidReason);
			if (result != VisibleValidity.Valid)
				return result;

			return SecurityDom.CoverUp.CanBeCoveredUp(Secret, invalidReason);
		}

		protected override IAssignmentUtility GetUtility()
		{
			return new CoverUpUtility(this);
		}

		protected override void OnRelease()
		{
			base.OnRelease();
			Secret = null;
			SecurityDom = null;
		}

		public override string[] GetPlayerActionHierarchy()
		{
			return new string[]{ "Intrigue", "Secrets" };
		}

		public override bool IsSameAssignment(Assignment other)
		{
			// Two cover-ups count as the same only when the base comparison agrees and both target
			// the same secret instance.
			return base.IsSameAssignment(other) && (other as CoverUpAssignment).Secret == Secret;
		}

		public override void Populate(Dictionary<string, object> textDictionary)
		{
			base.Populate(textDictionary);
			textDictionary["Secret"] = Secret;
		}

		public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
		{
			// Effectiveness is rounded to a whole percent, e.g. 37.6 shows as +38%, matching the
			// per-tick chance rolled in PreTickSpecific.
			text.AppendColorCodedSigned(((int)System.Math.Round(atEffectiveness)), 0, "%").Append(" Chance Secret becomes harder to discover (per turn)");
		}

		public override void AppendEffectDescription(LazyText text, TextContext context)
		{
			// With no specific effectiveness, the full possible range of 0% to 100% is shown.
			text.AppendColorCodedSigned(0, "%").Append(" to ").AppendColorCodedSigned(100, "%").Append(" Chance Secret becomes harder to discover (per turn)");
		}

		protected override void DoSpecific()
		{
			base.DoSpecific();

			// The assignee learns the secret they are hiding; the Contains check avoids calling
			// BecomeAware a second time.
			if (!Secret.AwareCharacterList.Contains(Assignee))
				Secret.BecomeAware(Assignee);
		}

		protected override bool PreTickSpecific()
		{
			// Returning false stops the work as soon as the secret is no longer fully Valid for
			// cover-up, visible invalid states included.
			if (SecurityDom.CoverUp.CanBeCoveredUp(Secret, null) != VisibleValidity.Valid)
				return false;

			// CalculateEffectiveness is a percent from 1 to 100, so it is scaled to a probability
			// of success for each tick.
			if (Game.Random.NextDouble() < CalculateEffectiveness(null) / 100)
			{
				// The update is opened before CoverUp so that it can name the assignee, the head
				// and the perpetrators; the head and perpetrators are added only at player-only
				// importance.
				EventUpdate update = Game.Events.OpenUpdate("Security.CoverUpUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				update.SetLocation(Assignee.Location);
				update.AddRelatedCharacter(Assignee, "Character");
				update.AddRelatedCharacter(House.GetCurrentHead(), MinimumImportance.PlayerOnly);
				update.AddRelatedCharacters(Secret.PerpetratorList, MinimumImportance.PlayerOnly);
				update.SetParameter("Assignee", Assignee);
				update.SetParameter("Secret", Secret);
				update.IsHidden = true;

				// The hidden update is handed to the secret to track as revealable, tying this
				// record to the secret itself.
				Secret.TrackRevealableUpdate(update);

				// CoverUp runs before the difficulty is read, so the Difficulty parameter and the
				// Finished description reflect the new value.
				Secret.CoverUp();
				update.SetParameter("Difficulty", Secret.EffectiveDiscoveryDifficulty);
				if (Secret.EffectiveDiscoveryDifficulty == SecretDiscoveryDifficulty.Never)
					update.AddDescription("Finished");
				Game.Events.CloseUpdate(update);

				// Reaching Never returns false and ends the ticks; a failed roll or any lower
				// difficulty returns true to continue.
				if (Secret.EffectiveDiscoveryDifficulty == SecretDiscoveryDifficulty.Never)
					return false;
			}

			return true;
		}

		private class CoverUpUtility : AssignmentUtility<CoverUpAssignment>
		{
			public CoverUpUtility(CoverUpAssignment assignment) : base(assignment) { }

			protected override float GetUtilityAtMaxEffectiveness()
			{
				Character head = Assignment.House.GetCurrentHead();
				// Multiplies three clamped mappings: opinion 0..1 maps to 1..0, difficulty/3 maps
				// 0..1 to 1..0.5, and severity 0..2 maps to 0..1. Example: opinion 0.25,
				// difficulty 1 and severity 1 give 0.75 × 0.833 × 0.5 ≈ 0.31.
				return (ExtraMath.LinearMapClamp(Assignment.Game.Domains.Get<OpinionDom>().GetGeneralOpinion(head), 0, 1, 1, 0)
					* ExtraMath.LinearMapClamp(((int)Assignment.Secret.EffectiveDiscoveryDifficulty) / 3f, 0, 1, 1, .5f)
					* ExtraMath.LinearMapClamp(Assignment.Secret.Severity, 0, 2, 0, 1));
			}
		}
	}
}
