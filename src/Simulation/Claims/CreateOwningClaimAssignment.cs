/*
 * An assignment in which a house member fabricates a weak owning claim for the house's faction on
 * one star system. Get draws an instance from a pool and initializes it. IsValid and
 * PreTickSpecific gate the work, and CompleteSpecific adds the claim and reports it through an
 * event update with emotions attached. The nested utility scores how worthwhile the assignment is
 * for the AI, from who owns the target and how many of the faction's claims are already exercised
 * by someone other than its legal leader.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
	class CreateOwningClaimAssignment
		:	AssignmentOnSystem
	{
		#region CtorsAndFactory

		public static CreateOwningClaimAssignment Get(Game game, CreateOwningClaimAssignmentFactory factory, House house, StarSystem targetSystem)
		{
			// Instances come from a pool rather than the constructor, so all per-use state must be
			// set by the initializer call that follows.
			var asmt = DisposablePooledObject.Get(() => new CreateOwningClaimAssignment(), 128);
			asmt.InitializeAssignmentOnSystem(game, "Claims.CreateOwningClaimAssignment", factory, house, targetSystem);
			return asmt;
		}

		CreateOwningClaimAssignment()
		{ }

		#endregion //CtorsAndFactory

		#region Methods

		/// <summary>
		/// The base checks run first and their result is returned unchanged if it is not Valid.
		/// After that the target is rejected in two cases: the faction already holds an owning
		/// claim of any strength on it, or it lies neither inside the house's domain nor in the
		/// nearby-system list. A house with no faction skips the claim check. invalidReason may be
		/// null, so the reason text is only appended when a buffer is supplied.
		/// </summary>
		public override VisibleValidity IsValid(LazyText invalidReason)
		{
			var result = base.IsValid(invalidReason);
			if (result != VisibleValidity.Valid)
				return result;

			Faction claimant = House.GetFaction();
			if (claimant != null)
			{
				FactionClaims factionClaims = claimant.Get<FactionClaims>();
				if (factionClaims != null && factionClaims.GetOwningClaimStrength(TargetSystem) != ClaimStrength.None)
				{
					if (invalidReason != null) invalidReason.Append(claimant, " already has an owning claim on ", TargetSystem);
					return VisibleValidity.InvalidShow;
				}
			}

			// Both conditions must fail to reject, so a system inside the domain passes even when
			// it is not in the nearby list.
			if (!CoreDom.Traversal.IsMemberOfDomainOf(House, TargetSystem) && !House.GetDomain().Get<IProximityChecker>().NearbySystemList.Contains(TargetSystem))
			{
				if (invalidReason != null) invalidReason.Append(TargetSystem, " is not directly connected to (or contained in) your territory");
				return VisibleValidity.InvalidShow;
			}

			return VisibleValidity.Valid;
		}

		public override string[] GetPlayerActionHierarchy()
		{
			return new[] { "Claims", "Acquire Claims" };
		}

		public override string GetPlayerActionCategory(Entity context)
		{
			if (context is StarSystem)
				return "Political";
			return base.GetPlayerActionCategory(context);
		}

		protected override IAssignmentUtility GetUtility()		{ return new CreateOwningClaimUtility(this); }

		public override void AppendEffectDescription(LazyText text, TextContext context)
		{
			text.Append(House.GetFaction(), " acquires a weak owning claim on ", TargetSystem);
		}

		/// <summary>
		/// Rechecked before ticking, because the claim may have been gained some other way after
		/// the assignment started; this returns false when the house has no faction or a claim
		/// already exists.
		/// </summary>
		protected override bool PreTickSpecific()
		{
			var faction = House.GetFaction();
			return faction != null && faction.Get<FactionClaims>().GetOwningClaimStrength(TargetSystem)== ClaimStrength.None;
		}

		/// <summary>
		/// The update's characters are gathered before the claim is added, and leader, current
		/// leader and archon are each added once even when they are the same person.
		/// </summary>
		protected override void CompleteSpecific()
		{
			base.CompleteSpecific();

			var claimant = House.GetFaction();
			var leader = House.GetCurrentHead();
			var currentLeader = TargetSystem.GetCurrentLeader();
			var archon = TargetSystem.GetCurrentArchon();

			var update = Game.Events.OpenUpdate("Claims.AcquireOwningClaimUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			update.SetLocation(TargetSystem, "StarSystem");
			update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
			update.AddRelatedCharacter(Assignee, MinimumImportance.Highest, "Assignee");
			update.AddRelatedCharacter(leader, MinimumImportance.High, null);
			if (currentLeader != null && currentLeader != leader)
				update.AddRelatedCharacter(currentLeader, MinimumImportance.High, "CurrentLeader");
			if (archon != null && archon != currentLeader && archon != leader)
				update.AddRelatedCharacter(archon, MinimumImportance.High, "CurrentArchon");
			update.SetParameter("ClaimingFaction", claimant);

			// The claim is added before GetOwningClaim is read, so the update's Claim parameter
			// refers to the newly created weak claim.
			claimant.Get<FactionClaims>().AddOwningClaim(TargetSystem, ClaimStrength.Weak);
			update.SetParameter("Claim", claimant.Get<FactionClaims>().GetOwningClaim(TargetSystem));

			var emotionDom = Game.Domains.Get<EmotionDom>();
			emotionDom.AddEventEmotion(update, "Claims.GainedFactionClaimEmotion", claimant.LeaderList);
			if (currentLeader != null && currentLeader != leader)
				emotionDom.AddEventEmotion(update, "Claims.FabricatedClaimEmotion", currentLeader, ResponsibleParty.Divide(leader, 0.75f, Assignee, 0.25f));

			Game.Events.CloseUpdate(update);
		}

		#endregion //Methods

		#region Utility

		class CreateOwningClaimUtility
			:	AssignmentUtility<CreateOwningClaimAssignment>
		{
			public CreateOwningClaimUtility(CreateOwningClaimAssignment assignment)
				:	base(assignment)
			{ }

			/// <summary>
			/// The score has two parts. The first is a base from the target: 0.25 for a system the
			/// faction already owns, raised to 0.5 if any other faction is nearby. For a foreign
			/// system it is the politics heuristic toward the owner mapped from -1..1 onto 1..0, so
			/// -1 gives 1, 0 gives 0.5 and 1 gives 0. The second part scales that base down by the
			/// count of the faction's claims whose exerciser is not its legal leader, mapped 1..4
			/// onto 1..0: with 2 such claims a 0.5 base becomes about 0.33, and from 4 on the score
			/// is 0.
			/// </summary>
			protected override float GetUtilityAtMaxEffectiveness()
			{
				float utility = 0;

				Faction claimant = Assignment.House.GetFaction();
				if (claimant == null)
					return utility;

				if (Assignment.TargetSystem.Faction == claimant)
				{
					var starProx = Assignment.TargetSystem.Get<StarProximity>();
					if (starProx != null)
					{
						utility = 0.25f;
						for (int i = 0; i < starProx.NearbyFactionList.Count; ++i)
						{
							if (starProx.NearbyFactionList[i] != claimant)
							{
								utility = 0.5f;
								break;
							}
						}
					}
				}
				else
				{
					var claimantPolitics = claimant.Get<FactionPoliticsMap>();
					if (claimantPolitics != null)
						utility = claimantPolitics.GetHeuristic(Assignment.TargetSystem.Faction).LinearMapClamp(-1, 1, 1, 0);
				}

				var claimantFactionClaims = claimant.Get<FactionClaims>();
				if (claimantFactionClaims != null)
				{
					Character rightfulLeader = claimant.GetLegalLeader();
					float numOVerlaps = 0;
					foreach (var claim in claimantFactionClaims.OwningClaims)
					{
						if (claim.CurrentExerciser != rightfulLeader)
							++numOVerlaps;
					}
					// The count includes every owning claim, so the AI loses interest as more of
					// the faction's claims are exercised by someone other than its legal leader.
					utility *= numOVerlaps.LinearMapClamp(1, 4, 1, 0);
				}

				return utility;
			}
		} // class CreateOwningClaimUtility

		#endregion //Utility
	} // class CreateOwningClaimAssignment
} // namespace Telmetra.StarDynasties.Engine.Simulation.Claims
