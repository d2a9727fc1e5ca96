/*
 * Moves star systems from one faction to another and builds the decisions and events around each
 * transfer. CanGive and CanDemand decide whether a transfer or a demand is allowed. OfferSystem
 * and DemandSystem turn an allowed request into a decision for the other side's leader. Every path
 * that goes through ends in Do, which adds emotions and status events, changes the owner, and
 * adjusts favour and claims. The constructor builds the weight trees, caches the demand-acceptance
 * weight, and registers the class with ClaimsDom so that pressing a claim on a system also ends in
 * Do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Scripts;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;
using CoreEntityExtensions = Telmetra.StarDynasties.Engine.Simulation.Core.CoreEntityExtensions;
using Faction = Telmetra.StarDynasties.Engine.Faction;
using Game = Telmetra.StarDynasties.Engine.Game;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
	/// <summary>
	/// Registered as a claim-pressing factory in its constructor, so ClaimsDom can call the
	/// explicit interface members at the end of the class for owning claims on star systems.
	/// </summary>
	class GiveSystem : IClaimPressingActionFactory
	{
		private static ILog Log = LogManager.GetLogger(typeof(GiveSystem));

		/// <summary>
		/// Moral strength passed to the rule behind GiveSystemFavour, which is raised only for
		/// transfers made as a Gift.
		/// </summary>
		public const int FavourStrength = 2;

		/// <summary>
		/// Domain handles are fetched once in the constructor and used by every later method and
		/// lambda.
		/// </summary>
		private Game Game;
		private CoreDom CoreDom;
		private EmotionDom EmotionDom;
		private Engine.OpinionSys.OpinionDom OpinionDom;
		private PoliticsDom PoliticsDom;
		private ClaimsDom ClaimsDom;
		private SocialStatusDom SocialStatusDom;

		/// <summary>
		/// Triggered in Do for Gift transfers, from the blamed character toward the recipient
		/// faction's legal leader.
		/// </summary>
		public readonly SimpleMoralActFactory GiveSystemFavour;
		readonly ICalculationNode KeepSystemWeight;
		readonly ICalculationNode ChooseFactionWeight;
		/// <summary>
		/// Element 0 must stay a DecisionFactorSum, because RefuseSystem casts it to read back its
		/// lowest factor.
		/// </summary>
		readonly List<ICalculationNode> OfferSystemWeightList;
		/// <summary>
		/// Used as the weight of the accept choice built for a pressed owning claim in
		/// GetAcceptDemandChoice.
		/// </summary>
		readonly ICalculationNode AcceptClaimDemandWeight;

		/// <summary>
		/// True when the system has no archon, when its leader is not its archon, or when the
		/// target sits in a different league than the system's faction. If both leagues are null
		/// they count as equal, so the league test adds nothing.
		/// </summary>
		public static bool IsLosingLeaderLosingStatus(StarSystem starSystem, Faction targetFaction)
		{
			var currentLeader = starSystem.GetCurrentLeader();
			var currentArchon = starSystem.GetCurrentArchon();
			return (currentArchon == null) || (currentLeader != currentArchon) || (targetFaction.League != starSystem.Faction.League);
		}

		/// <summary>
		/// Mirror of the check above from the receiving side: no archon for the target faction, a
		/// leader who is not the archon, or a league that differs from the system owner's.
		/// </summary>
		public static bool IsGainingLeaderGainingStatus(StarSystem starSystem, Faction targetFaction)
		{
			var currentTargetLeader = targetFaction.GetCurrentLeader();
			var currentTargetArchon = targetFaction.GetCurrentArchon();
			return (currentTargetArchon == null) || (currentTargetLeader != currentTargetArchon) || (targetFaction.League != starSystem.Faction.League);
		}

		/// <summary>
		/// ClaimsDom must be fetched before it is used for registration and for caching the
		/// "DemandSystem" weight. DemandSystem later reads that weight back under the same key.
		/// </summary>
		public GiveSystem(Game game)
		{
			Game = game;
			CoreDom = Game.Domains.Get<CoreDom>();
			EmotionDom = Game.Domains.Get<EmotionDom>();
			PoliticsDom = Game.Domains.Get<PoliticsDom>();
			ClaimsDom = Game.Domains.Get<ClaimsDom>();
			OpinionDom = Game.Domains.Get<Engine.OpinionSys.OpinionDom>();
			SocialStatusDom = Game.Domains.Get<SocialStatusDom>();

			ClaimsDom.AddClaimPressingFactory(this);

			GiveSystemFavour = new SimpleMoralActFactory(Game, "Politics.GiveSystemFavour", MoralActType.Favour, new MoralRuleFactory(Game, "Politics.GiveSystemFavourMoralRule", FavourStrength));

			// Squares one minus the direct-vassal penalty. A penalty of 0.4 gives 0.6, and 0.6
			// squared is 0.36.
			KeepSystemWeight = new Square(new OneMinusX(new DirectVassalPenalty(Game, "Actor")));

			// Squares the product of three factors. Mutual approval maps -2, 0 and 2 to 0, 1 and
			// 2, clamped. Kinship maps 0 to 0.85 onto 1 to 2, unclamped. The third factor depends
			// on whether Actor is master of Faction: if so, the vassal's size relative to Actor
			// maps 0, 0.5 and 0.6 to 1, 0.5 and 0, so a vassal with 60% or more of Actor's systems
			// scores 0. Otherwise political stance maps 0 to 1 onto 0 to 0.5. Example: approval 0
			// gives 1, kinship 0 gives 1 and stance 1 gives 0.5, so the product 0.5 squares to
			// 0.25.
			ChooseFactionWeight = new Square(
				new Multiply(
					new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "Faction"), -2f, 0f, 2f, 0f, 1f, 2f),
					new LinearMap(new AdjKinshipFactor(Game, "Actor", "Faction"), 0f, .85f, 1f, 2f),
					new IfThenElse("Is Vassal?",
						delegate(Dictionary<string, object> context) { return CoreDom.Traversal.IsMaster(context.GetFaction("Actor"), context.GetFaction("Faction")); },
						new ThreePointMapClamp(new GetValueCalc("Size of Vassal Relative to Me", c => (float)c.GetFaction("Faction").SystemList.Count() / (float)c.GetFaction("Actor").SystemList.Count()), 0f, .5f, .6f, 1f, .5f, 0f),
						new LinearMapClamp(new PoliticalStanceCalc(Game, "Actor", "Faction"), 0f, 1f, 0f, .5f)
					)
				)
			);

			// Element 0 adds per-character noise of ±0.1 to two named reasons. Approval maps -2, 0
			// and 2 to -1, 0 and 0.25. The next direct-vassal penalty maps 0 to 1 onto 1 to -0.25.
			// Element 1 is a fixed 0.01.
			OfferSystemWeightList = new List<ICalculationNode>
			{
				// 0
				new DecisionFactorSum(
					Game,
					new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0.0f, 1.0f, -0.1f, 0.1f),

					"!Politics.GiveSystem.BadRelationshipReason",
					new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "StarSystem"),
					                       -2.0f, 0.0f, 2.0f,
										   -1.0f, 0.0f, 0.25f),

					"!Politics.GiveSystem.AdministrativeReason",
					new LinearMapClamp(new NextDirectVassalPenalty(Game, "Actor"),
					                   0, 1,
					                   1, -0.25f)
				),

				// 1
				new ConstantValue(0.01f)
			};

			// Squares (ideal number of rulers + 1) divided by the number of led systems. An ideal
			// of 3 with 8 systems gives 4/8 = 0.5, which squares to 0.25.
			AcceptClaimDemandWeight = new Square(
				new Multiply(
					new Divide(new ConstantValue(1f), new GetValueCalc("Number of Led Systems", c => (float)c.GetFaction("Actor").SystemList.Count())),
					new GetValueCalc("Ideal Num Vassals+1", c => PoliticsDom.VassalLimit.GetIdealNumRulers(c.GetFaction("Actor")) + 1)
				)
			);

			// The local reuses the type's name. Its factors become the acceptance weight for fixed
			// system demands, cached under "DemandSystem".
			var DecisionFactorSum = new DecisionFactorSum();
			// The ratio (ideal rulers + 1) / led systems maps 0, 1 and 2 to 0.25, 0 and -0.25,
			// clamped. A faction with few systems relative to its ideal therefore leans toward
			// refusing.
			DecisionFactorSum.AddFactor("!Politics.GiveSystem.FixedDemandRefuseReason",
				new ThreePointMapClamp(new Divide(new GetValueCalc("Ideal Num Vassals+1", c => PoliticsDom.VassalLimit.GetIdealNumRulers(c.GetFaction("Actor")) + 1),
				                                  new GetValueCalc("Number of Led Systems", c => (float)c.GetFaction("Actor").SystemList.Count())),
				                       0, 1.0f,
				                       2, 0.25f,
				                       0, -0.25f));
			// Kinship with the target maps 0 to 1 onto 0 to -0.25, so closer kin lower the weight
			// of giving the system up.
			DecisionFactorSum.AddFactor("!Politics.GiveVassal.KinshipDemandRefuseReason", new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "TargetSystem"), 0, 1.0f, 0, -0.25f));
			ClaimsDom.PressClaimDemand.CacheAcceptFixedDemandWeight("DemandSystem", DecisionFactorSum);
		}

		/// <summary>
		/// Base check shared by both CanGive overloads and by CanDemand through them. Each failure
		/// here is hidden and adds no reason text.
		/// </summary>
		public VisibleValidity CanGive(Character actor, LazyText invalidReason)
		{
			if (actor == null) return VisibleValidity.InvalidHide;
			if (!actor.IsAlive() || !actor.IsCurrent() || !actor.IsLeader()) return VisibleValidity.InvalidHide;
			var faction = actor.GetFaction();
			if (faction == null) return VisibleValidity.InvalidHide;
			return VisibleValidity.Valid;
		}

		/// <summary>
		/// The base check runs first so that actor is known to be non-null before GetFaction is
		/// called. Structural mismatches are hidden. War constraints and lack of a border are shown
		/// with a reason. ignoreExplicitWar is passed straight to the war constraint check.
		/// </summary>
		public VisibleValidity CanGive(Character actor, StarSystem starSystem, Faction targetFaction, LazyText invalidReason, bool ignoreExplicitWar = false)
		{
			// Have to be alive & current
			var canGivePlot = CanGive(actor, invalidReason);
			if (canGivePlot != VisibleValidity.Valid) return canGivePlot;

			// A valid transfer needs the actor's faction to own the system and the target to be a
			// different faction.
			if (starSystem == null || targetFaction == null) return VisibleValidity.InvalidHide;
			var actorFaction = actor.GetFaction();
			// we're giving the system to someone else
			if (actorFaction != starSystem.Faction || actorFaction == targetFaction || starSystem.Faction == targetFaction) return VisibleValidity.InvalidHide;
			// this should be checked in can demand, because ai will never attempt to demand a system
			if (starSystem.IsCapitalSystem()) return VisibleValidity.InvalidHide;

			// are involved in these wars
			if (actorFaction.Get<FactionWars>().IsConstrainedFromTransferring(starSystem, targetFaction, ignoreExplicitWar))
			{
				// invalidReason can be null when the caller only needs the validity value.
				if (invalidReason != null)
					invalidReason.Append(actor, " cannot give away ", starSystem, " because it is involved in, or nearby to, an ongoing war");
				return VisibleValidity.InvalidShow;
			}
			// we're giving to a faction we're not nearby
			if (!starSystem.Get<Engine.ProximitySys.StarProximity>().NearbyFactionList.Contains(targetFaction))
			{
				if (invalidReason != null)
					invalidReason.Append(actor, " cannot give ", starSystem, " to ", targetFaction, " because it is not bordering that faction");
				return VisibleValidity.InvalidShow;
			}

			return VisibleValidity.Valid;
		}

		/// <summary>
		/// Checks a demand from the actor's side, then reuses CanGive from the system leader's
		/// point of view with the actor's faction as the recipient.
		/// </summary>
		public VisibleValidity CanDemand(Character actor, StarSystem starSystem, LazyText invalidReason)
		{
			if (actor == null || starSystem == null) return VisibleValidity.InvalidHide;
			// have to be alive & current & lord
			if (!actor.IsAlive() || !actor.IsCurrent() || !actor.IsLeader()) return VisibleValidity.InvalidHide;
			var actorFaction = actor.GetFaction();

			// Any owning claim strength other than None hides the demand.
			if (actorFaction.Get<FactionClaims>().GetOwningClaimStrength(starSystem) != ClaimStrength.None) return VisibleValidity.InvalidHide;

			// this should be checked in can demand, because ai will never attempt to demand a system
			if (starSystem.IsCapitalSystem())
			{
				if (invalidReason != null)
					invalidReason.Append(starSystem, " is the capital");
				return VisibleValidity.InvalidHide;
			}

			// we don't want actors forcing systems away when their faction is at war & getting leader bonus champion defence
			if (actorFaction.Get<FactionWars>().ExplicitWars.Any(w => w.DefendingFaction == starSystem.Faction && w.ChampionedClaim != null))
			{
				if (invalidReason != null)
					invalidReason.Append(actor, " cannot make demands in the war with ", starSystem.Faction, " because the war is championing a claim");
				return VisibleValidity.InvalidShow;
			}

			// The system leader can be null; the base CanGive check turns that into InvalidHide.
			var starLeader = starSystem.GetCurrentLeader();
			var canGivePlot = CanGive(starLeader, starSystem, actorFaction, invalidReason);
			if (canGivePlot != VisibleValidity.Valid) return canGivePlot;

			return VisibleValidity.Valid;
		}

		/// <summary>
		/// Lists the nearby factions other than the owner. None of the CanGive checks are applied
		/// here.
		/// </summary>
		public IEnumerable<Faction> GetValidTargets(StarSystem starSystem)
		{
			return starSystem.Get<Engine.ProximitySys.StarProximity>().NearbyFactionList.Where(f => !(f == starSystem.Faction));
		}

		/// <summary>
		/// When the system's faction is master of the target, the system goes over at once as a
		/// Gift and no decision is asked for. Otherwise the target's leader chooses between
		/// accepting and refusing.
		/// </summary>
		public void OfferSystem(StarSystem starSystem, Faction targetFaction)
		{
			// Should not need to ask if they are a vassal, just give it to them if a vassal
			if (CoreDom.Traversal.IsMaster(starSystem.Faction, targetFaction))
			{
				Do(starSystem, targetFaction, starSystem.GetCurrentLeader(), GiveContext.Gift);
				return;
			}

			var eventUpdate = Game.Events.OpenUpdate("Politics.GiveSystem.OfferSystemUpdate", StoryAbstraction.TightDependent);
			eventUpdate.SetLocation(starSystem, "StarSystem");
			eventUpdate.AddRelatedCharacter(starSystem.GetCurrentLeader(), "Leader");

			// The target faction's leader owns the decision, weighted by OfferSystemWeightList.
			var decision = new Decision(targetFaction.GetCurrentLeader(), OfferSystemWeightList);
			decision.AddChoice(new DecisionChoice(Game, "Politics.GiveSystem.AcceptChoice", () => Do(starSystem, targetFaction, starSystem.GetCurrentLeader(), GiveContext.Gift),
			                                      new DecisionChoice.Config {
				                                            TitleKey = "General.AcceptOffer",
				                                            SuggestedInfoList = new List<SuggestedInfo>
				                                            {
					                                            new SuggestedInfo<SystemClaimsPanel>(starSystem),
					                                            new SuggestedInfo(targetFaction)
				                                            }}
										  )
			);
			// RefuseChoice adds the system to the context and runs RefuseSystem, which explains
			// the refusal to a player who made the offer.
			decision.AddChoice(new DecisionChoice(Game, "Politics.GiveSystem.RefuseChoice", () => RefuseSystem(starSystem, targetFaction),
			                                      new DecisionChoice.Config {
				                                            TitleKey = "General.RefuseOffer",
				                                            SuggestedInfoList = new List<SuggestedInfo>
				                                            {
					                                            new SuggestedInfo<SystemClaimsPanel>(starSystem),
					                                            new SuggestedInfo(targetFaction)
				                                            },
				                                            ExtendContext = new RefList {{ "StarSystem", starSystem }}
				                                      }
										  )
			);

			// Closes the update opened above as the decision, so the choice is made within this
			// event.
			Game.Events.CloseAsDecision(eventUpdate, decision);
		}

		/// <summary>
		/// The header update wraps the demand event. The accept choice forces the transfer to the
		/// demanding faction, weighted by the weight cached under "DemandSystem" in the
		/// constructor. An EndWar consequence raises both leaders' importance to Highest.
		/// </summary>
		public void DemandSystem(Faction demandingFaction, StarSystem starSystem)
		{
			var headerUpdate = Game.Events.OpenUpdate("Politics.GiveSystem.DemandHeaderUpdate", ContextWhileOpen.DoesntProvideContext, StoryAbstraction.TightDependent);
			headerUpdate.SetLocation(starSystem, "StarSystem");

			var demandingLeader = demandingFaction.GetCurrentLeader();
			var defendingLeader = starSystem.GetCurrentLeader();
			var demandConsequence = ClaimsDom.PressClaimDemand.GetDemandConsequence(demandingLeader, defendingLeader);

			// Open the main result update
			var eventUpdate = Game.Events.OpenUpdate("Politics.GiveSystem.DemandUpdate", StoryAbstraction.TightDependent);
			eventUpdate.SetLocation(starSystem, null);
			eventUpdate.AddRelatedCharacter(demandingLeader, demandConsequence == DemandConsequence.EndWar ? MinimumImportance.Highest : MinimumImportance.High, "Leader");
			eventUpdate.AddRelatedCharacter(defendingLeader, demandConsequence == DemandConsequence.EndWar ? MinimumImportance.Highest : MinimumImportance.High, "TargetLeader");
			eventUpdate.SetParameter("StarSystem", starSystem);

			// Yield the choices
			var acceptChoice = new DecisionChoice(Game,
			                                      "Politics.GiveSystem.DemandedChoice",
			                                      () => Do(starSystem, demandingFaction, demandingFaction.GetCurrentLeader(), GiveContext.Forced),
			                                      new DecisionChoice.Config
			                                      {
				                                            ParameterDictionary = new Dictionary<string, object>
				                                            {
					                                            { "TargetSystem", starSystem },
					                                            { "TargetFaction", demandingFaction },
				                                            },
				                                            WeightCalculation = ClaimsDom.PressClaimDemand.GetCachedAcceptFixedDemandWeight("DemandSystem", defendingLeader, demandingLeader),
				                                            ExtendContext = new RefList { { "TargetSystem", starSystem } }
			                                      });

			// Open the immoral only emotion
			var nExistingSystems = defendingLeader.GetFaction().SystemList.Count();
			EmotionDom.AddEventEmotion(eventUpdate, "Claims.DemandSystemEmotion", defendingLeader, ResponsibleParty.Solely(demandingLeader), FactionGainedEmotion.CalculateIntensityMultiplier(nExistingSystems, nExistingSystems - 1));

			// Main event
			ClaimsDom.PressClaimDemand.FixedDemand(eventUpdate, demandingLeader, defendingLeader, acceptChoice, new ParamedScript(Game, " to be given ownership of {0}", starSystem));

			// close the events
			Game.Events.CopyPresentationFromLastChild();
			Game.Events.CloseUpdate(headerUpdate);
		}

		/// <summary>
		/// The old faction, leader, archon and ruler are read before ChangeFactionOfStarSystem,
		/// because that call makes starSystem.Faction the target. Loss effects run before the
		/// change and gain effects after it, all inside one update that needs at least two related
		/// characters.
		/// </summary>
		public void Do(StarSystem starSystem, Faction targetFaction, Character blamedCharacter, GiveContext context)
		{
			var oldFaction = starSystem.Faction;
			var oldLeader = starSystem.GetCurrentLeader();
			var oldArchon = starSystem.GetCurrentArchon();
			var oldRuler = starSystem.GetCurrentRuler();
			var givSystemUpdate = Game.Events.OpenUpdate("Politics.GiveSystem.GiveSystemUpdate", StoryAbstraction.TightDependent);

			givSystemUpdate.SetLocation(starSystem, "StarSystem");
			givSystemUpdate.AddRelatedCharacter(oldLeader, MinimumImportance.Medium, "Leader");
			givSystemUpdate.AddRelatedCharacter(targetFaction.GetCurrentLeader(), MinimumImportance.Medium);
			givSystemUpdate.AddRelatedCharacter(oldRuler, MinimumImportance.Medium);
			givSystemUpdate.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
			givSystemUpdate.SetParameter("Faction", targetFaction);
			// Loss emotions and status are skipped only when the old faction is a league master
			// and the target is in the same league. Inside the block, a non-master giving to its
			// own league feels 0.25 of the usual intensity. The count passed is the remaining
			// system count: an owner with 6 systems passes 5.
			if (!(oldFaction.League != null && oldFaction.IsMasterFaction() && targetFaction.League == oldFaction.League))
			{
				foreach (var oldLeaderEmotion in starSystem.Faction.LeaderList)
				{
					EmotionDom.AddEmotion(new SystemLostEmotion(Game, givSystemUpdate, oldLeaderEmotion, null, new[] { starSystem },
					                                            starSystem.Faction.SystemList.Count() - 1,
					                                            // if they are on the same team we don't consider it all that bad
					                                            (oldFaction.League != null && oldFaction.League == targetFaction.League) ? .25f : 1f));
				}
				SocialStatusDom.AddEvent(SystemLostStatusEvent.Get(Game, givSystemUpdate, oldLeader, starSystem));
			}
			// When the old faction is a vassal and the system leaves its league, the master's
			// leaders feel the loss at half intensity and the old archon takes the status loss.
			var oldFactionsMaster = oldFaction.GetMasterFaction();
			if (oldFactionsMaster != null && oldFactionsMaster != oldFaction && oldFaction.League != targetFaction.League)
			{
				foreach (var oldMasterLeaderEmotion in oldFactionsMaster.LeaderList)
				{
					EmotionDom.AddEmotion(new SystemLostEmotion(Game, givSystemUpdate, oldMasterLeaderEmotion, null, new[] { starSystem }, starSystem.Faction.SystemList.Count() - 1, .5f));
				}
				// Social Status
				SocialStatusDom.AddEvent(SystemLostStatusEvent.Get(Game, givSystemUpdate, oldArchon, starSystem));
			}

			CoreDom.EdgeChanges.ChangeFactionOfStarSystem(starSystem, targetFaction, true);

			// Mirrors the loss rule: gain effects are skipped only when the target is a league
			// master receiving from its own league.
			if (targetFaction.League == null || !targetFaction.IsMasterFaction() || targetFaction.League != oldFaction.League)
			{
				foreach (var newLeaderEmotion in targetFaction.LeaderList)
				{
					EmotionDom.AddEmotion(new SystemGainedEmotion(Game, givSystemUpdate, newLeaderEmotion, ResponsibleParty.Solely(blamedCharacter), targetFaction.SystemList.Count() - 1, new[] { starSystem }));
				}
				SocialStatusDom.AddEvent(SystemGainedStatusEvent.Get(Game, givSystemUpdate, targetFaction.GetCurrentLeader(), starSystem));
			}

			var newFactionsMaster = targetFaction.GetMasterFaction();
			// A recipient's master shares the gain at half intensity only when the system changes
			// league.
			if (newFactionsMaster != null && newFactionsMaster != targetFaction && oldFaction.League != targetFaction.League)
			{
				foreach (var newMasterLeaderEmotion in newFactionsMaster.LeaderList)
				{
					EmotionDom.AddEmotion(new SystemGainedEmotion(Game, givSystemUpdate, newMasterLeaderEmotion, ResponsibleParty.Solely(blamedCharacter), targetFaction.SystemList.Count() - 1, new []{ starSystem }, .5f));
				}
				SocialStatusDom.AddEvent(SystemGainedStatusEvent.Get(Game, givSystemUpdate, newFactionsMaster.GetCurrentLeader(), starSystem));
			}

			var legalLeader = targetFaction.GetLegalLeader();
			// Only gifts create a favour owed by the recipient's legal leader; Forced transfers
			// raise no moral act here.
			if (context == GiveContext.Gift)
			{
				GiveSystemFavour.TriggerMoralActs(givSystemUpdate, blamedCharacter, legalLeader, null);
			}

			// For transfers that are not forced, an existing owning claim of the old faction is
			// weakened and the recipient gets a weak owning claim. Forced transfers leave claims
			// as they are.
			if (context != GiveContext.Forced)
			{
				var ownershipClaim = oldFaction.Get<FactionClaims>().GetOwningClaim(starSystem);
				if (ownershipClaim != null)
				{
					targetFaction.Get<FactionClaims>().AddOwningClaim(starSystem, ClaimStrength.Weak);
					ownershipClaim.Weaken();
				}
			}

			Game.Events.CloseUpdate(givSystemUpdate);
		}

		/// <summary>
		/// Reports a refused offer. When the player made the offer, the description key of the
		/// lowest factor from OfferSystemWeightList element 0 is added as the reason.
		/// </summary>
		void RefuseSystem(StarSystem starSystem, Faction targetFaction)
		{
			var eventUpdate = Game.Events.OpenUpdate("Politics.GiveSystem.RefusalUpdate", StoryAbstraction.TightDependent);

			eventUpdate.SetLocation(starSystem, "StarSystem");
			eventUpdate.AddRelatedCharacter(targetFaction.GetCurrentLeader(), MinimumImportance.High, "Leader");
			eventUpdate.AddRelatedCharacter(starSystem.GetCurrentLeader(), MinimumImportance.PlayerOnly);
			if (starSystem.GetCurrentLeader() == Game.PlayerCharacter)
			{
				eventUpdate.AddDescription(((DecisionFactorSum)OfferSystemWeightList[0]).GetKeyOfLastLowestFactor());
			}
			Game.Events.CloseUpdate(eventUpdate);
		}


		/// <summary>
		/// Direct pressing applies only to an owning claim on a non-capital system that the current
		/// leader's own faction already holds, so the leader can hand it over to the claimant.
		/// </summary>
		bool IClaimPressingActionFactory.CanPressDirectly(Character actor, Claim claim)
		{
			var systemClaim = claim as OwningClaim;
			if (systemClaim != null && actor.IsLeader() && actor.IsCurrent())
			{
				var actorFaction = actor.GetFaction();
				if (systemClaim.ClaimedSystem.Faction == actorFaction && !systemClaim.ClaimedSystem.IsCapitalSystem())
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The pressing actor gives up the system, so the actor is the loser.
		/// </summary>
		Character IClaimPressingActionFactory.GetLoserIfPressedSuccessfully(Character actor, Claim claim)
		{
			return actor;
		}

		/// <summary>
		/// Expects an OwningClaim. Accepting forces the claimed system to the claiming faction,
		/// weighted by AcceptClaimDemandWeight.
		/// </summary>
		DecisionChoice IClaimPressingActionFactory.GetAcceptDemandChoice(Character blamedCharacter, Character acceptingCharacter, Claim claim)
		{
			var systemClaim = claim as OwningClaim;
			return new DecisionChoice(Game,
			                                      "Politics.GiveSystem.DemandedChoice",
			                                      () => Do(systemClaim.ClaimedSystem, systemClaim.ClaimingFaction, blamedCharacter, GiveContext.Forced),
			                                      new DecisionChoice.Config
			                                      {
				                                            ParameterDictionary = new Dictionary<string, object>
				                                            {
					                                            { "TargetSystem", systemClaim.ClaimedSystem },
					                                            { "TargetFaction", systemClaim.ClaimingFaction },
				                                            },
				                                            WeightCalculation = AcceptClaimDemandWeight
			                                      });
		}

		/// <summary>
		/// Championing hands the system over as a Gift, so the favour act fires and the claim
		/// changes in Do apply.
		/// </summary>
		void IClaimPressingActionFactory.Champion(Character actor, Claim claim)
		{
			var systemClaim = claim as OwningClaim;
			Do(systemClaim.ClaimedSystem, systemClaim.ClaimingFaction, actor, GiveContext.Gift);
		}

		/// <summary>
		/// Championing adds no moral acts here; any moral effect comes from Do.
		/// </summary>
		IEnumerable<MoralAct> IClaimPressingActionFactory.GetChampionMoralActs(Character actor, Claim claim)
		{
			return Enumerable.Empty<MoralAct>();
		}

		/// <summary>
		/// Text keys for the demand and champion actions.
		/// </summary>
		string IClaimPressingActionFactory.DemandActionName { get { return "Politics.GiveSystem.DemandAction"; } }
		string IClaimPressingActionFactory.ChampionActionName { get { return "Politics.GiveSystem.ChampionAction"; } }
	}
}
