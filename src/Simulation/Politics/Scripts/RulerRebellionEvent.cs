/*
 * Runs a ruler's rebellion against the leader of their faction and offers it as a way to press
 * claims. Rebel visits the faction's other ruling houses nearest-first and lets each house's head
 * decide, through a weighted decision, whether to join. RulerRebellion then opens one event update
 * in which it records losses and moral outcomes, refounds a dead faction named by the championed
 * claim or else creates a new one, starts the war and moves the joined houses over. The
 * claim-pressing interface methods send demanded and championed claims down the same Rebel path,
 * and the constructor registers the instance with the claims domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Scripts;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Relationships;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
	internal class RulerRebellionEvent: IClaimPressingActionFactory
	{
		private readonly Game Game;
		private readonly MoralityDom Morality;
		private readonly PoliticsDom PoliticsDom;
		private readonly EmotionDom Emotion;
		private readonly WarDom Wars;
		private readonly ClaimsDom Claims;
		private readonly CoreDom CoreDom;
		private readonly OpinionDom OpinionDom;
		private readonly SocialStatusDom SocialStatusDom;
		public readonly RulerRebellionCrime RulerRebellionCrime;
		private readonly List<ICalculationNode> JoinRebellionWeightList;

		string IClaimPressingActionFactory.DemandActionName { get { return "Politics.RulerRebellion.DemandAction"; } }
		string IClaimPressingActionFactory.ChampionActionName { get { return "Politics.RulerRebellion.ChampionAction"; } }
		/// <summary>
		/// Every demand-acceptance choice built in GetAcceptDemandChoice shares this fixed weight
		/// of 1.
		/// </summary>
		private readonly ICalculationNode AcceptClaimDemandWeight = new ConstantValue(1f);

		public RulerRebellionEvent (Game game)
		{
			Game = game;
			Morality = Game.Domains.Get<MoralityDom>();
			PoliticsDom = Game.Domains.Get<PoliticsDom>();
			Emotion = Game.Domains.Get<EmotionDom>();
			Wars = Game.Domains.Get<WarDom>();
			Claims = Game.Domains.Get<ClaimsDom>();
			CoreDom = Game.Domains.Get<CoreDom>();
			OpinionDom = Game.Domains.Get<OpinionDom>();
			SocialStatusDom = Game.Domains.Get<SocialStatusDom>();
			// The instance is registered as a claim-pressing factory before RulerRebellionCrime is
			// built, and that crime receives this same instance.
			Claims.AddClaimPressingFactory(this);
			RulerRebellionCrime = new RulerRebellionCrime (Game, this);
			// Holds two entries, in the same order as the Join and Refuse choices that Rebel adds
			// to each decision. The first is a Heaviside node over the sum of nine factors that
			// weigh the actor's approval and kinship toward the old and new leader, proximity to
			// other rebels, and political comfort. The second is a constant 0.001.
			JoinRebellionWeightList = new List<ICalculationNode>
			{
				new Heaviside (new Sum (new ICalculationNode[] { //deciding factors
					new ThreePointMapClamp (new AdjApprovalTo (Game, "Actor", "OldLeader"), -1f, -0.1f, 1f, 0.9f, 0f, -1.1f), //adjusted approval of old leader
					new LinearMapClamp (new ApprovalTo (Game, "OldLeader", "Actor"), -1f, 1f, 0.5f, -0.5f), //approval of actor
					new ThreePointMapClamp (new AdjApprovalTo (Game, "Actor", "NewLeader"), -1f, 0.1f, 1f, -1.1f, 0f, 0.9f), //adjusted approval of new leader
					new LinearMapClamp (new ApprovalTo (Game, "NewLeader", "Actor"), -1f, 1f, -0.5f, 0.5f), //approval of actor
					new LinearMapClamp (new AdjKinshipFactor (Game, "Actor", "OldLeader", false), 0f, 0.85f, 0f, -0.5f), //kinsfactor between actor and oldleader
					new LinearMapClamp (new AdjKinshipFactor (Game, "Actor", "NewLeader", false), 0f, 0.85f, 0f, 0.5f), //kinsfactor between actor and newleader
					new IfThenElse (
						"Is Nearby To Another Rebel", //if
						(Dictionary<string, object> c) => {
							// RebelHouseList is read from the RefList built in Rebel, so this node
							// works only inside that decision's context. An actor whose home
							// system is near no house in that list adds -0.25 to the sum instead
							// of 0.
							var house = c.GetHouse("Actor");
							var prox = house.HomeSystem.Get<StarProximity>();
							return ((List<House>)c["RebelHouseList"]).Any(r => prox.IsNearbyTo(r.HomeSystem));
						},
						new ConstantValue(0f), //then
						new ConstantValue(-0.25f) //else
					), 
					new LinearMap (new FactorPoliticalComfortHeuristic( // worse if : [ strongly instersts in the immorality ] OR [ is threatend by the immorality ]
						Game,
						new AdjMoralStrengthFromChoice("Actor"), //adjusted morality strength of the choice
						"Actor",
						null, //let ai handle this
						-0.2f, //banished
						0.2f, //banished
						0.6f, //despairing
						3f, //gratifying
						1f, //paradise
						0.25f //save
					), -1f, 0f, -0.25f, 0f), 
					new LinearMap (new FactorPoliticalComfortHeuristic( // worse if : [ strongly instersts in the immorality ] OR [ is charging against the immorality ]
						Game,
						new AdjChargedAgainst(Game, "Actor", "OldLeader"), //adjusted charge against the old leader
						"Actor",
						null, //let ai handle this
						-0.2f, //banished
						0.2f, //banished
						0.6f, //despairing
						3f, //gratifying
						1f, //paradise
						0.25f //save
					), -1f, 0f, 0.25f, 0f),
				})),
				new ConstantValue(0.001f)
			};
		}

		public bool IsValid (Character actor)
		{
			// A faction leader cannot rebel against itself, so leaders are rejected along with
			// dead, non-current and non-ruling characters.
			return actor != null && actor.IsAlive() && actor.IsCurrent() && actor.IsRuler() && !actor.IsLeader();
		}

		/// <summary>
		/// Returns the first leading claim, in LeadingClaims order, that relates to control of the
		/// ruler's home system. Returns null when the ruler has no CharacterClaims component or no
		/// claim matches.
		/// </summary>
		public Claim GetRelevantPersonalClaim (Character ruler)
		{
			var homeSystem = ruler.GetHomeSystem();
			var claims = ruler.Get<CharacterClaims>();
			if (claims != null) {
				foreach (var claim in claims.LeadingClaims) {
					if (claim.RelatesToControlOf(homeSystem)) {
						return claim;
					}
				}
			}
			return null;
		}

		public void Rebel(Character ruler)
		{
			// Only this overload checks IsValid. The claim may be null, in which case
			// RulerRebellion skips claim tracking, and PredictRebelFaction returns null, so no
			// faction is refounded.
			if (IsValid(ruler)) {
				var claim = GetRelevantPersonalClaim(ruler);
				Rebel(ruler, claim, ruler);
			}
		}

		public void Rebel (Character ruler, Claim championedClaim, Character blamedCharacter, IEnumerable<MoralActOutcome> threatenedOutcomes = null)
		{
			// The join decisions below are made as TightDependent children. The previous edge is
			// restored before RulerRebellion, which opens its own update with an explicit
			// abstraction.
			var oldChildEdge = Game.Events.NextChildAbstraction;
			Game.Events.SetNextChildEdge(StoryAbstraction.TightDependent);

			var rebelHouse = ruler.House;
			var rebelFaction = rebelHouse.GetFaction();
			// The legal leader and the current leader can differ. The join decisions use the
			// current leader, while the moral acts use the legal one.
			var oldLeader = rebelFaction.GetLegalLeader();
			var leader = rebelFaction.GetCurrentLeader();
			var masterHouse = rebelFaction.GetLeadingHouse();
			var rulingClaim = championedClaim as RulingClaim;
			// The list is seeded with the rebel's own house so distances are measured from it.
			// This seed is removed again once the loop has finished.
			var rebelHouseList = new List<House>() { rebelHouse };
			//These are not necessarily independent, so go one at a time
			var otherRulerList = rebelFaction.GetRulingHouses().Where(h => h != rebelHouse && h != masterHouse).ToList();
			while (otherRulerList.Count > 0)
			{
				// The list is re-sorted on every pass because each house that joins becomes a new
				// point to measure from. For example, with rebel A, house B at 1 step and house C
				// at 3 steps, B is asked first. If B joins and C is 1 step from B, C's distance
				// drops to 1.
				otherRulerList.Sort((h1, h2) => {
					int dist1 = rebelHouseList.Select(r => r.HomeSystem.GetStepDistance(h1.HomeSystem)).Min();
					int dist2 = rebelHouseList.Select(r => r.HomeSystem.GetStepDistance(h2.HomeSystem)).Min();
					if (dist1 < dist2)
						return -1;
					if (dist1 > dist2)
						return 1;
					// Ties on nearest-rebel distance are broken by distance to the original rebel
					// house.
					dist1 = rebelHouse.HomeSystem.GetStepDistance(h1.HomeSystem);
					dist2 = rebelHouse.HomeSystem.GetStepDistance(h2.HomeSystem);
					if (dist1 < dist2)
						return -1;
					if (dist1 > dist2)
						return 1;
					return 0;
				});
				var houseJoins = false;
				// A house whose home system is the very system named by a championed RulingClaim
				// is never asked, and houseJoins stays false for it.
				if (rulingClaim == null || rulingClaim.ClaimedSystem != otherRulerList [0].HomeSystem)
				{
					var head = otherRulerList [0].GetCurrentHead();
					// The head decides with the current leader as OldLeader, the rebel as
					// NewLeader and the growing rebel list as context for the weight nodes.
					var decision = new Decision (head, JoinRebellionWeightList, new RefList {
						{ "OldLeader", leader }, // The Leader //Use the current leader so that their opinion doesn't change won't change mid-update
						{ "NewLeader", ruler }, // The Rebel Ruler
						{ "RebelHouseList", rebelHouseList } // The houses which will be in the rebel faction
					});
					//join
					decision.AddChoice (new DecisionChoice (Game, "Politics.RulerRebellion.JoinChoice", delegate {
						houseJoins = true;
					}, new DecisionChoice.Config {
						MoralActOutcomes = Morality.GetOutcomes (PoliticsDom.ChangeAllegiance.ChangedAllegianceCrime.GetMoralActs (head, oldLeader, PredictRebelFaction(rebelHouse.HomeSystem, championedClaim), rebelHouse.HeadList))
					}));
					//do not join
					decision.AddChoice (new DecisionChoice (Game, "Politics.RulerRebellion.RefuseChoice", delegate {
						houseJoins = false;
					}));
					// houseJoins is read right after this call, so only a choice delegate run
					// during CloseAsDecision can change the result for this house.
					Game.Events.CloseAsDecision (null, decision);
				}
				if (houseJoins) {
					rebelHouseList.Add (otherRulerList [0]);
				}
				// The front house is removed whether it joined or not, so each house is considered
				// exactly once.
				otherRulerList.RemoveAt (0);
			}
			// Drops the seeded rebel house, leaving only the houses that joined, possibly none.
			rebelHouseList.RemoveAt (0);

			Game.Events.SetNextChildEdge(oldChildEdge);

			RulerRebellion (rebelHouse, rebelHouseList, championedClaim, blamedCharacter, threatenedOutcomes);
		}

		private void RulerRebellion (House rebelHouse, List<House> otherRebelHouseList, Claim championedClaim, Character blamedCharacter, IEnumerable<MoralActOutcome> threatenedOutcomes = null) {
			var starSystem = rebelHouse.HomeSystem;
			var rebelFaction = rebelHouse.GetFaction();
			var oldLeader = rebelFaction.GetLegalLeader();
			var leader = rebelFaction.GetCurrentLeader();
			var rebelCharacter = rebelHouse.GetCurrentHead();
			// The update opens under a Pre name and is renamed once the rebel faction is known and
			// set as a parameter.
			var update = Game.Events.OpenUpdate("RulerRebellionUpdate.Pre", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			update.SetLocation(starSystem);
			update.AddRelatedCharacter (rebelCharacter, MinimumImportance.Medium, "RebelLeader");
			update.AddRelatedCharacter (leader, MinimumImportance.Medium, "Leader");
			update.SetParameter("StarSystem", starSystem);
			if (championedClaim != null) {
				Claims.TrackPressedClaim (update, championedClaim);
			}

			foreach (var character in rebelFaction.LeaderList) {
				// Each leader of the old faction gets a lost-system emotion that blames the rebel
				// head alone, based on the faction's current system count.
				Emotion.AddEmotion(new SystemLostEmotion(Game, update, character, ResponsibleParty.Solely(rebelCharacter), new[] { starSystem }, rebelFaction.SystemList.Count(), 1));
			}
			SocialStatusDom.AddEvent(SystemLostStatusEvent.Get(Game, update, rebelFaction.GetCurrentLeader(), starSystem));

			IEnumerable<MoralActOutcome> rulerRebellionCrimeOutcomes;
			// Pre-computed threatened outcomes are reused and converted from threat to actual,
			// instead of triggering fresh moral acts.
			if (threatenedOutcomes == null) {
				rulerRebellionCrimeOutcomes = RulerRebellionCrime.TriggerMoralActs (update, rebelCharacter, oldLeader, championedClaim); //ResponsibleParties are correct
			} else {
				rulerRebellionCrimeOutcomes = threatenedOutcomes; 
				RulerRebellionCrime.ThreatToActual(threatenedOutcomes);
			}

			//check if we are resurrecting a faction
			Faction rebelFaction_;
			// A non-null result means the championed leading claim targets a dead faction whose
			// control covers this system, so that faction is refounded instead of a new one being
			// created.
			var resurrectedFaction = PredictRebelFaction(starSystem, championedClaim);
			if (resurrectedFaction != null) {
				RebellionResurrectsFaction (rebelHouse, championedClaim as LeadingClaim, blamedCharacter);
				rebelFaction_ = resurrectedFaction;
			} else {
				// A new faction joins the old faction's league, unless the old faction is a master
				// faction, in which case it is given no league.
				rebelFaction_ = PoliticsDom.Faction.CreateNewFaction (starSystem, rebelFaction.IsMasterFaction() ? null : rebelFaction.League);
			}
			update.SetParameter ("RebelFaction", rebelFaction_);
			update.UpdateName = "RulerRebellionUpdate";
			// The first outcome that carries a debt becomes the war's justification. If no outcome
			// has one, the war starts with a null crime and a null debt.
			var warCrime = rulerRebellionCrimeOutcomes.FirstOrDefault(o => o.ResultingDebt != null);
			Wars.StartWar(rebelFaction_, rebelFaction, warCrime, warCrime == null ? null : warCrime.ResultingDebt, championedClaim);
			// The tag marks the rebel house as leading a rebellion while the joined houses change
			// allegiance, and is cleared right after.
			rebelHouse.SetProcessTag("LeadingRulerRebellion");
			if (otherRebelHouseList != null) {
				update.SetParameter("MultipleRebels", true);
				update.SetParameter("RebelRulerList", new PersistableList<House>(otherRebelHouseList));
				for (int i = 0; i < otherRebelHouseList.Count; i++) {
					if (otherRebelHouseList[i] != rebelHouse) {
						var house = otherRebelHouseList[i];
						// The child edge is set before every call so that each allegiance change
						// is opened as a LeakyDependent child.
						Game.Events.SetNextChildEdge(StoryAbstraction.LeakyDependent);
						PoliticsDom.ChangeAllegiance.ChangeAllegiance(house, rebelFaction_);
					}
				}
			}
			rebelHouse.ClearProcessTag("LeadingRulerRebellion");

			// The old legal leader is passed in so that the parent side of the claim comparison is
			// the old faction.
			StrengthenRebelClaims (update, rebelHouse, otherRebelHouseList, oldLeader); 

			// Every faction that held a master-as-vassal claim on the old faction gets a master
			// claim of the same strength on the rebel faction.
			foreach (var claim in rebelFaction.Get<FactionClaims>().MasterAsVassalClaims)
			{
				claim.ClaimingFaction.Get<FactionClaims>().AddMasterClaim(rebelFaction_ , claim.Strength);
			}
			Game.Events.CloseUpdate(update);
		}

		// Check if this rebellion "re-captures" the capital of a former independent faction; if so, predict the refounding
		private Faction PredictRebelFaction (StarSystem rebelCapital, Claim championedClaim)
		{
			// This is a pure check with no side effects, so Rebel can call it to predict outcomes
			// before RulerRebellion acts on the same result.
			Faction refoundedFaction = null;
			var leadingClaim = championedClaim as LeadingClaim;
			if (leadingClaim != null && !leadingClaim.ClaimedFaction.IsAlive() && leadingClaim.RelatesToControlOf(rebelCapital)) {
				refoundedFaction = leadingClaim.ClaimedFaction;
			}
			return refoundedFaction;
		}

		//This is dependent, so it should expand if Rebel does
		private void RebellionResurrectsFaction (House rebelHouse, LeadingClaim leadingClaim, Character blamedCharacter) {
			var systemInQuestion = rebelHouse.HomeSystem;
			var rebelCharacter = rebelHouse.GetCurrentHead();
			House house;
			
			// A legal claimant keeps their own house, which is moved to the rebelling system if it
			// lives elsewhere. Otherwise a new house is generated there, and the claimant is
			// placed in it and appointed head.
			if (leadingClaim.Claimant.IsLegal())
			{
				house = leadingClaim.Claimant.House;
				if(house.HomeSystem != systemInQuestion)
				{
					CoreDom.EdgeChanges.ChangeHomeSystemOfHouse(house, systemInQuestion);
				}
			}
			else
			{
				// The args object is disposed as soon as the house has been generated.
				using (var args = NewHouseArgs.Get(systemInQuestion))
				{
					house = PoliticsDom.GenerateNew.NewHouse(args);
				}

				PoliticsDom.House.ChangeHouse(leadingClaim.Claimant, house);

				PoliticsDom.Head.AppointHead.Appoint(rebelCharacter, leadingClaim.Claimant, house, blamedCharacter);
			}

			// The claimant's house replaces the rebel house as ruling house only when they differ.
			if (house != rebelHouse) {
				CoreDom.EdgeChanges.SetRulingHouse(house);
			}
			Game.Events.SetNextChildEdge(StoryAbstraction.LeakyDependent);
			PoliticsDom.ResurrectDeadFaction.ResurrectFaction(systemInQuestion, leadingClaim.ClaimedFaction);
		}

		// Gives the rebel faction claims on the home systems of the rulers that joined
		// the rebellion, where the parent faction's claim on them is stronger.
		private void StrengthenRebelClaims (EventUpdate containingUpdate, House rebelHouse, List<House> otherRebelHouseList, Character legalLeader) {
			var parentFactionClaims = legalLeader.GetFaction().Get<FactionClaims>();
			var rebelFactionClaims = rebelHouse.GetFaction().Get<FactionClaims>();

			foreach (var otherRebelHouse in otherRebelHouseList) {
				var parentFactionClaim = parentFactionClaims.GetOwningClaimStrength(otherRebelHouse.HomeSystem);
				var rebelFactionClaim = rebelFactionClaims.GetOwningClaimStrength(otherRebelHouse.HomeSystem);

				if(parentFactionClaim > rebelFactionClaim && otherRebelHouse.LegalHead.Get<CharacterClaims>().GetRulingClaimStrength(otherRebelHouse.HomeSystem) != ClaimStrength.None)
				{
					// Adds one to the rebel faction's own current strength rather than copying the
					// parent's, and only when the parent's claim is stronger and the house's legal
					// head has a ruling claim on the system. For example, a parent claim two steps
					// above the rebel's raises the rebel's by a single step.
					rebelFactionClaims.AddOwningClaim(otherRebelHouse.HomeSystem, rebelFactionClaim + 1); //These claims are proprietary now.
				}
			}
		}
		/* IClaimPressingActionFactory Implementation */
		public bool CanPressDirectly(Character actor, Claim claim)
		{
			var leadingClaim = claim as LeadingClaim;
			// Direct pressing needs a current, non-leader ruler and a leading claim that either
			// targets the actor's own faction or names a dead faction whose control relates to the
			// actor's home system.
			return leadingClaim != null && actor.IsRuler() && actor.IsCurrent() && !actor.IsLeader() && (leadingClaim.ClaimedFaction == actor.GetFaction() || (!leadingClaim.ClaimedFaction.IsAlive() && leadingClaim.RelatesToControlOf(actor.GetHomeSystem())));
		}
		Character IClaimPressingActionFactory.GetLoserIfPressedSuccessfully(Character actor, Claim claim)
		{
			// A successful press is lost by the actor's current leader.
			return actor.GetCurrentLeader();
		}
		DecisionChoice IClaimPressingActionFactory.GetAcceptDemandChoice(Character blamedCharacter, Character acceptingCharacter, Claim claim)
		{
			// If the claim is not a LeadingClaim, the Claim parameter below is null. The choice
			// itself still calls Rebel with the original claim.
			var rulingClaim = claim as LeadingClaim;
			return new DecisionChoice(Game,
				"Politics.RulerRebellion.DemandedChoice",
				delegate { Rebel(acceptingCharacter, claim, blamedCharacter); },
				new DecisionChoice.Config
				{
					ParameterDictionary = new Dictionary<string, object> { { "Claim", rulingClaim } }, //Seems dumb
					MoralActOutcomes = RulerRebellionCrime.GetOutcomes(acceptingCharacter, acceptingCharacter.GetLegalLeader(), claim),
					WeightCalculation = AcceptClaimDemandWeight
				}
			);
		}
		/// <summary>
		/// Championing makes the actor both the rebel and the blamed character, without the IsValid
		/// check done by the single-argument Rebel.
		/// </summary>
		void IClaimPressingActionFactory.Champion(Character actor, Claim claim)
		{
			Rebel(actor, claim, actor);
		}

		IEnumerable<MoralAct> IClaimPressingActionFactory.GetChampionMoralActs(Character actor, Claim claim)
		{
			// The moral acts are computed against the actor's legal leader, matching the acts used
			// for demand acceptance.
			return RulerRebellionCrime.GetMoralActs(actor, actor.GetLegalLeader(), claim);
		}
	}
}
