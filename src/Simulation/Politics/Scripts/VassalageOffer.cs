/*
 * Runs the diplomacy of vassalage: a faction offering to become another's vassal, a faction asking
 * another to become its vassal, and a faction demanding it, including the demand raised when a
 * master claim is pressed. The CanOffer, CanRequest and CanDemand checks decide whether each
 * action is valid, and whether a failure is shown to the player with a reason or hidden. Do,
 * Request and Demand open an event and give the target leader a decision, and the choices lead to
 * Accepted or to one of the refusal handlers. The AI weight trees are built once in the
 * constructor and kept in fields. The refusal handlers read back from the same factor-sum
 * instances those decisions used.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Scripts;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Heuristics = Telmetra.StarDynasties.Engine.Heuristics;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
	/// <summary>
	/// Implements IClaimPressingActionFactory so the claims domain can turn a master claim into a
	/// vassalage demand or a championed outcome. The constructor registers each instance with that
	/// domain.
	/// </summary>
	internal class VassalageOffer : IClaimPressingActionFactory
	{
		public const int FavourStrength = 3;
		private readonly Game Game;
		private readonly CoreDom CoreDom;
		private readonly PoliticsDom PoliticsDom;
		private readonly ClaimsDom ClaimsDom;
		private readonly EmotionDom EmotionDom;
		private readonly MoralityDom MoralityDom;
		private readonly SocialStatusDom SocialStatusDom;
		/// <summary>
		/// Weight for accepting a demand that comes from pressing a master claim, handed to
		/// GetAcceptDemandChoice; it depends only on the actor's accountable crimes.
		/// </summary>
		private readonly Telmetra.StarDynasties.Engine.AI.CalculationTree.ICalculationNode AcceptClaimDemandWeight;
		/// <summary>
		/// Holds two entries, the factor sum at index 0 and a small constant. Refused casts index 0
		/// to DecisionFactorSum, so that entry must stay first.
		/// </summary>
		private readonly List<Telmetra.StarDynasties.Engine.AI.CalculationTree.ICalculationNode> OfferDecisionWeightList;
		/// <summary>
		/// Same layout as the offer list; RequestRefused casts index 0 to DecisionFactorSum, so its
		/// order matters too.
		/// </summary>
		private readonly List<Telmetra.StarDynasties.Engine.AI.CalculationTree.ICalculationNode> RequestDecisionWeightList;

		#region IClaimPressingActionFactory Members

		/// <summary>
		/// Action names the claims domain uses for this factory's demand and champion actions.
		/// </summary>
		string IClaimPressingActionFactory.DemandActionName { get { return "Politics.OfferVassalage.DemandAction"; } }
		string IClaimPressingActionFactory.ChampionActionName { get { return "Politics.OfferVassalage.ChampionAction"; } }

		#endregion //IClaimPressingActionFactory Members

		/// <summary>
		/// Looks up each domain it needs from the game, registers itself as a claim-pressing
		/// factory, then builds the weight trees that every later decision shares.
		/// </summary>
		public VassalageOffer(Game game)
		{
			this.Game = game;
			CoreDom = this.Game.Domains.Get<CoreDom>();
			PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
			ClaimsDom = this.Game.Domains.Get<ClaimsDom>();
			EmotionDom = this.Game.Domains.Get<EmotionDom>();
			MoralityDom = this.Game.Domains.Get<MoralityDom>();
			SocialStatusDom = this.Game.Domains.Get<SocialStatusDom>();

			ClaimsDom.AddClaimPressingFactory(this);

			// The crimes value is negated and raised to the power 0.95, and the result is squared;
			// the multiply by 1 leaves the value unchanged.
			AcceptClaimDemandWeight = new Square(new Multiply(1,
				new Power(new Multiply(-1, new AccountableCrimesCalc(Game, "Actor")), new Telmetra.StarDynasties.Engine.AI.CalculationTree.ConstantValue(0.95f))));

			// Acceptance weight for a fixed vassalage demand. One factor combines mutual approval
			// with the actor's crimes, the other uses years since a major change. It is cached
			// under "DemandVassalage", and Demand fetches it by that same key, so both strings
			// must match.
			var acceptFixedDemandWeight = new Telmetra.StarDynasties.Engine.AI.CalculationTree.DecisionFactorSum();
			acceptFixedDemandWeight.AddFactor("!Claims.AcceptFixedDemand.ApprovalFromReason", new Multiply(
				new LinearMapClamp(new AdjSumMutualApprovals(Game, "AskingCharacter", "Actor"), -2, 0.4f, 1, 0),
				new LinearMapClamp(new AccountableCrimesCalc(Game, "Actor"), -2, 0, -2, 0)));
			acceptFixedDemandWeight.AddFactor("!Politics.Vassalage.FixedDemand.ConsistencyReason", new LinearMapClamp(new YearsSinceMajorChange(Game, "Actor"),
				0, 2, -0.5f, 0));
			ClaimsDom.PressClaimDemand.CacheAcceptFixedDemandWeight("DemandVassalage", acceptFixedDemandWeight);

			// Used when the target leader weighs an offer. Its nodes read the "Actor" and
			// "OfferingFaction" references, which Do supplies through the decision's RefList.
			OfferDecisionWeightList = new List<Telmetra.StarDynasties.Engine.AI.CalculationTree.ICalculationNode>()
			{
				new DecisionFactorSum(Game, 
					new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0, 1, -0.1f, 0.1f), "!DecisionFactor.UnshownReason",
					new IsAtWarWithCalc(Game, "Actor", "OfferingFaction"), "!Politics.Vassalage.OfferRefuse.TrustReason",
					new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "OfferingFaction"), -2, -0.75f, 2, -1.45f, -0.2f, 2.55f), "!DecisionFactor.UnshownReason",
					new LinearMapClamp(new HasTrait<Greedy>(Game, "Actor"),
						-1, 1, 0.2f, 0), "!DecisionFactor.UnshownReason",
					new LinearMapClamp(new HasTrait<Proud>(Game, "Actor"),
						-1, 1, 0.2f, 0)),
				new ConstantValue(0.01f)
			};

			// Used when the target leader weighs a request. The nodes compare the actor's military
			// strength with the median known sovereign, with the requesting faction and with its
			// enemies, and add enemy counts, approval, kinship, traits and time since a major
			// change. They read "RequestingFaction", which Request supplies.
			RequestDecisionWeightList = new List<Telmetra.StarDynasties.Engine.AI.CalculationTree.ICalculationNode>()
			{
				new DecisionFactorSum(Game, 
					new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0, 1, -0.1f, 0.1f), "!Politics.Vassalage.RequestRefuse.NotWeakReason",
					new ThreePointMapClamp(new CalcPWC(Game, 
							new MedianKnownSovereignStrength(Game),
							new DomainMilitaryStrength(Game, "Actor")), 
						0, 0.8f, 1, -2, 0f, 1), "!Politics.Vassalage.RequestRefuse.StrongerReason",
					new LinearMapClamp(new CalcPWC(Game,
							new DomainMilitaryStrength(Game, "RequestingFaction"), new DomainMilitaryStrength(Game, "Actor")),
						0, 0.67f, -1, 0), "!Politics.Vassalage.RequestRefuse.NotEmbattledReason",
					new ThreePointMapClamp(new CalcPWC(Game, new EnemyMilitaryStrength(Game, "Actor", false, false, true), new DomainMilitaryStrength(Game, "Actor", false)),
						0, 0.67f, 1, -0.25f, 0, 0.5f), "!Politics.Vassalage.RequestRefuse.NotEmbattledReason",
					new ThreePointMapClamp(new FactionNumEnemiesAnalysis(Game, "Actor"), -1, 0, 1, 0.5f, 0, -0.5f),
						"!DecisionFactor.UnshownReason",
					new LinearMapClamp(new PWCWorstOnSystemFromAny("Actor", false), 0.2f, 1, 0, 1), "!Politics.Vassalage.RequestRefuse.ApprovalReason",
					new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "RequestingFaction"), -2, 0, 2, -1, 0, 0.5f),
						"!DecisionFactor.UnshownReason",
					new LinearMap(new AdjKinshipFactor(Game, "Actor", "RequestingFaction", false), 0, 0.85f, 0, 0.5f), "!DecisionRefuse.AggressiveReason",
					new LinearMapClamp(new HasTrait<Brave>(Game, "Actor"), -1, 1, 0.15f, -0.15f), "!DecisionRefuse.GreedyReason",
					new LinearMapClamp(new HasTrait<Greedy>(Game, "Actor"), -1, 1, 0.15f, -0.15f), "!DecisionRefuse.ProudReason",
					new LinearMapClamp(new HasTrait<Proud>(Game, "Actor"), -1, 1, 0.15f, -0.15f), "!Politics.Vassalage.RequestRefuse.TooMuchChangeReason",
					new LinearMapClamp(new YearsSinceMajorChange(Game, "Actor"), 0, 2, -1, 0)),
				new ConstantValue(0.01f)
			};
		}

		/// <summary>
		/// A vassal faction can neither offer itself nor, through the calls in CanRequest and
		/// GetOfferTargets, request or list offer targets.
		/// </summary>
		public bool CanOffer(Faction faction)
		{
			return !faction.IsVassalFaction();
		}

		public bool CanOffer(Faction offeringFaction, Faction targetFaction)
		{
			// Uses the offering faction's current leader as the actor, so the leader checks in the
			// full overload apply to that character.
			return CanOffer(offeringFaction.GetCurrentLeader(), targetFaction);
		}

		public bool CanOffer(Character actor, Faction targetFaction)
		{
			return CanOffer(actor, targetFaction, null) == VisibleValidity.Valid;
		}

		/// <summary>
		/// Failures that make no sense to show come first and return InvalidHide: missing
		/// arguments, a dead target, an actor who is not a living current leader, the same faction,
		/// or an actor whose faction is a vassal. Later failures return InvalidShow and append a
		/// reason only when invalidReason is not null. Valid is returned only after every check
		/// passes.
		/// </summary>
		public VisibleValidity CanOffer(Character actor, Faction targetFaction, LazyText invalidReason)
		{
			if (actor == null || targetFaction == null || !targetFaction.IsAlive())
				return VisibleValidity.InvalidHide;

			if (!actor.IsAlive() || !actor.IsCurrent() || !actor.IsLeader())
				return VisibleValidity.InvalidHide;

			var actorFaction = actor.GetFaction();
			if (actorFaction == targetFaction)
				return VisibleValidity.InvalidHide;

			if (!CanOffer(actorFaction))
				return VisibleValidity.InvalidHide;

			if (!targetFaction.IsSovereign())
			{
				if (invalidReason != null)
					invalidReason.Append(targetFaction, " is a member of a league, and cannot have it's own vassals");

				return VisibleValidity.InvalidShow;
			}

			// The border check picks a scope on each side. It uses the target's own proximity when
			// the target has no league, and its league's proximity otherwise. The actor is looked
			// up as a faction, unless it is a master faction, in which case its league is looked
			// up. For example, if the actor is master of league L and the target belongs to league
			// M, then M's NearbyLeagueList must contain L.
			if (targetFaction.League == null)
			{
				if (!actorFaction.IsMasterFaction())
				{
					if (!targetFaction.Get<Engine.ProximitySys.FactionProximity>().NearbyFactionList.Contains(actorFaction))
					{
						if (invalidReason != null)
							invalidReason.Append(actorFaction, " does not border ", targetFaction);

						return VisibleValidity.InvalidShow;
					}
				}
				else
				{
					if (!targetFaction.Get<Engine.ProximitySys.FactionProximity>().NearbyLeagueList.Contains(actorFaction.League))
					{
						if (invalidReason != null)
							invalidReason.Append(actorFaction, " does not border ", targetFaction);

						return VisibleValidity.InvalidShow;
					}
				}
			}
			else
			{
				if (!actorFaction.IsMasterFaction())
				{
					if (!targetFaction.League.Get<LeagueProximity>().NearbyFactionList.Contains(actorFaction))
					{
						if (invalidReason != null)
							invalidReason.Append(actorFaction, " does not border ", targetFaction.League);

						return VisibleValidity.InvalidShow;
					}
				}
				else
				{
					if (!targetFaction.League.Get<LeagueProximity>().NearbyLeagueList.Contains(actorFaction.League))
					{
						if (invalidReason != null)
							invalidReason.Append(actorFaction, " does not border ", targetFaction.League);

						return VisibleValidity.InvalidShow;
					}
				}
			}

			return VisibleValidity.Valid;
		}

		/// <summary>
		/// Mirrors CanOffer with the roles reversed. Here the actor's faction would become the
		/// master, so it must itself be sovereign and proximity is read from the actor's side. A
		/// target that is already a vassal, or one the actor's faction is at war with, is hidden.
		/// </summary>
		internal VisibleValidity CanRequest(Character actor, Faction targetFaction, LazyText invalidReason)
		{
			if (actor == null || targetFaction == null || !targetFaction.IsAlive())
				return VisibleValidity.InvalidHide;

			if (!actor.IsAlive() || !actor.IsCurrent() || !actor.IsLeader())
				return VisibleValidity.InvalidHide;

			var actorFaction = actor.GetFaction();
			if (actorFaction == targetFaction)
				return VisibleValidity.InvalidHide;

			if (!CanOffer(actorFaction))
				return VisibleValidity.InvalidHide;

			if (!actorFaction.IsSovereign())
			{
				if (invalidReason != null)
					invalidReason.Append(targetFaction, " is a member of a league, and cannot have it's own vassals");

				return VisibleValidity.InvalidShow;
			}

			// A shared non-null league means the target already sits under the actor's faction, so
			// the request is shown as invalid.
			if (actorFaction.League != null && actorFaction.League == targetFaction.League)
			{
				if (invalidReason != null)
					invalidReason.Append(targetFaction, " is already a vassal of ", actorFaction);

				return VisibleValidity.InvalidShow;
			}

			if (targetFaction.IsVassalFaction())
				return VisibleValidity.InvalidHide;

			if (actorFaction.Get<Engine.Simulation.Politics.Wars.Components.FactionWars>().IsConsideredAtWarWith(targetFaction))
				return VisibleValidity.InvalidHide;

			// Same scope selection as in CanOffer, with the sides swapped: the actor's faction or
			// league is checked for a border with the target faction, or with the target's league
			// when the target is a master faction.
			if (actorFaction.League == null)
			{
				if (!targetFaction.IsMasterFaction())
				{
					if (!actorFaction.Get<Engine.ProximitySys.FactionProximity>().NearbyFactionList.Contains(targetFaction))
					{
						if (invalidReason != null)
							invalidReason.Append(actorFaction, " does not border ", targetFaction);

						return VisibleValidity.InvalidShow;
					}
				}
				else
				{
					if (!actorFaction.Get<Engine.ProximitySys.FactionProximity>().NearbyLeagueList.Contains(targetFaction.League))
					{
						if (invalidReason != null)
							invalidReason.Append(actorFaction, " does not border ", targetFaction);

						return VisibleValidity.InvalidShow;
					}
				}
			}
			else
			{
				if (!targetFaction.IsMasterFaction())
				{
					if (!actorFaction.League.Get<LeagueProximity>().NearbyFactionList.Contains(targetFaction))
					{
						if (invalidReason != null)
							invalidReason.Append(actorFaction.League, " does not border ", targetFaction);

						return VisibleValidity.InvalidShow;
					}
				}
				else
				{
					if (!actorFaction.League.Get<LeagueProximity>().NearbyLeagueList.Contains(targetFaction.League))
					{
						if (invalidReason != null)
							invalidReason.Append(actorFaction.League, " does not border ", targetFaction);

						return VisibleValidity.InvalidShow;
					}
				}
			}

			return VisibleValidity.Valid;
		}

		public bool CanDemand(Character actor, Faction targetFaction)
		{
			return CanDemand(actor, targetFaction, null) == VisibleValidity.Valid;
		}

		/// <summary>
		/// Runs its own demand-specific checks first, then reuses CanOffer with the target's leader
		/// as the one who would offer.
		/// </summary>
		public VisibleValidity CanDemand(Character actor, Faction targetFaction, LazyText invalidReason)
		{
			if (actor == null || targetFaction == null || !targetFaction.IsAlive())
				return VisibleValidity.InvalidHide;

			if (!actor.IsAlive() || !actor.IsCurrent() || !actor.IsLeader())
				return VisibleValidity.InvalidHide;

			var actorFaction = actor.GetFaction();
			if (actorFaction == targetFaction)
				return VisibleValidity.InvalidHide;

			// Any master-claim strength other than None hides the demand.
			if (actorFaction.Get<Engine.Simulation.Claims.Components.FactionClaims>().GetMasterAsMasterClaimStrength(targetFaction) != ClaimStrength.None)
				return VisibleValidity.InvalidHide;

			// A war against the target that champions a claim blocks demands within it; the reason
			// names the actor and the target.
			if (actorFaction.Get<Wars.Components.FactionWars>().ExplicitWars.Any(w => w.DefendingFaction == targetFaction && w.ChampionedClaim != null))
			{
				if (invalidReason != null)
					invalidReason.Append(actor, " cannot make demands in the war with ", targetFaction, " because the war is championing a claim");

				return VisibleValidity.InvalidShow;
			}

			var targetCurrentLeader = targetFaction.GetCurrentLeader();
			// The demand is valid only if the target's current leader could validly offer
			// vassalage to the actor's faction. That result, and any reason it appended, is passed
			// straight up.
			var validOffer = CanOffer(targetCurrentLeader, actorFaction, invalidReason);
			if (validOffer != VisibleValidity.Valid)
				return validOffer;

			return VisibleValidity.Valid;
		}

		/// <summary>
		/// A lazy iterator, so proximity is read only when the result is enumerated, and a vassal
		/// faction yields nothing. Candidates are independent neighbours and the master factions of
		/// neighbouring leagues other than the faction's own league.
		/// </summary>
		public IEnumerable<Faction> GetOfferTargets(Faction offeringFaction)
		{
			if (CanOffer(offeringFaction))
			{
				foreach (var faction in offeringFaction.Get<Engine.ProximitySys.FactionProximity>().NearbyFactionList)
				{
					if (faction.IsIndependentFaction())
						yield return faction;
				}
				foreach (var league in offeringFaction.Get<Engine.ProximitySys.FactionProximity>().NearbyLeagueList)
				{
					if (league != offeringFaction.League)
						yield return league.MasterFaction;
				}
			}
		}

		/// <summary>
		/// The offering faction proposes to become the target's vassal. Validity is checked again
		/// here, and when it fails no event or decision is created. The target's current leader
		/// makes the decision.
		/// </summary>
		public void Do(Faction offeringFaction, Faction targetFaction)
		{
			if (CanOffer(offeringFaction, targetFaction))
			{
				var offeringCurrentLeader = offeringFaction.GetCurrentLeader();
				var targetCurrentLeader = targetFaction.GetCurrentLeader();

				var evt = Game.Events.OpenUpdate("Politics.VassalageOffer.OfferUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				evt.SetLocation(offeringFaction.CapitalSystem);
				evt.AddRelatedCharacter(offeringCurrentLeader, "Leader");

				var decision = new Decision(targetCurrentLeader, OfferDecisionWeightList, new RefList()
				{
					{ "OfferingFaction", offeringFaction }
				});

				// Acceptance uses the Gift context, so Accepted also gives the target a weak
				// master claim and forgives past trespasses. The offering leader is the blamed
				// character.
				decision.AddChoice(new DecisionChoice(Game, "Politics.VassalageOffer.AcceptChoice", () => Accepted(offeringFaction, targetFaction, offeringCurrentLeader, GiveContext.Gift), new DecisionChoice.Config()
				{
					TitleKey = "General.AcceptOffer",
					SuggestedInfoList = new List<SuggestedInfo>()
					{
						new SuggestedInfo(offeringCurrentLeader),
						new SuggestedInfo<Wars.WarsPanel>(offeringFaction)
					}
				}));

				decision.AddChoice(new DecisionChoice(Game, "Politics.VassalageOffer.RefuseChoice", () => Refused(offeringFaction, targetFaction), new DecisionChoice.Config()
				{
					TitleKey = "General.RefuseOffer",
					SuggestedInfoList = new List<SuggestedInfo>()
					{
						new SuggestedInfo(offeringCurrentLeader),
						new SuggestedInfo<Wars.WarsPanel>(offeringFaction)
					}
				}));

				Game.Events.CloseAsDecision(evt, decision);
			}
		}

		/// <summary>
		/// Asks the target to become the requesting faction's vassal. On acceptance the target is
		/// passed to Accepted as the offering faction, so the target joins the requester's league.
		/// </summary>
		public void Request(Faction requestingFaction, Faction targetFaction)
		{
			var requestingCurrentLeader = requestingFaction.GetCurrentLeader();
			var targetCurrentLeader = targetFaction.GetCurrentLeader();

			var evt = Game.Events.OpenUpdate("Politics.VassalageOffer.RequestUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			evt.SetLocation(requestingFaction.CapitalSystem);
			evt.AddRelatedCharacter(requestingCurrentLeader, "Leader");

			var decision = new Decision(targetCurrentLeader, RequestDecisionWeightList,
				new RefList()
				{
					{ "RequestingFaction", requestingFaction }
				});

			decision.AddChoice(new DecisionChoice(Game, "Politics.VassalageOffer.Request.AcceptChoice", () => Accepted(targetFaction, requestingFaction, targetCurrentLeader, GiveContext.Gift), new DecisionChoice.Config()
			{
				TitleKey = "General.AcceptRequest"
			}));
			decision.AddChoice(new DecisionChoice(Game, "Politics.VassalageOffer.Request.RefuseChoice", () => RequestRefused(requestingFaction, targetFaction), new DecisionChoice.Config()
			{
				TitleKey = "General.RefuseRequest"
			}));

			Game.Events.CloseAsDecision(evt, decision);
		}

		/// <summary>
		/// Unlike Do, this method leaves the decision to the claims domain's FixedDemand, and
		/// acceptance uses the Forced context.
		/// </summary>
		public void Demand(Faction demandingFaction, Faction targetFaction)
		{
			var demandingCurrentLeader = demandingFaction.GetCurrentLeader();
			var targetCurrentLeader = targetFaction.GetCurrentLeader();
			// The consequence lowers both leaders' minimum importance to Low when it is EndWar,
			// and otherwise uses Medium.
			var demandConsequence =  ClaimsDom.PressClaimDemand.GetDemandConsequence(demandingCurrentLeader, targetCurrentLeader);

			// The header update stays open while the demand update is opened and handed to
			// FixedDemand. CopyPresentationFromLastChild runs before the header is closed, so the
			// header takes its presentation from that child.
			var demandHeaderEvt = Game.Events.OpenUpdate("Politics.VassalageOffer.DemandHeaderUpdate", ContextWhileOpen.DoesntProvideContext, StoryAbstraction.TightDependent);
			demandHeaderEvt.SetLocation(targetFaction.CapitalSystem);
			demandHeaderEvt.SetParameter("TargetLeader", targetCurrentLeader);

			var demandEvt = Game.Events.OpenUpdate("Politics.VassalageOffer.DemandUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			demandEvt.SetLocation(demandingFaction.CapitalSystem);
			demandEvt.AddRelatedCharacter(demandingCurrentLeader, demandConsequence == DemandConsequence.EndWar ? MinimumImportance.Low : MinimumImportance.Medium, "Leader");
			demandEvt.AddRelatedCharacter(targetCurrentLeader, demandConsequence == DemandConsequence.EndWar ? MinimumImportance.Low : MinimumImportance.Medium, "TargetLeader");
			// Roles are swapped, so the target becomes the demander's vassal. The context is
			// Forced, the demanding leader is blamed, and the weight comes from the tree cached in
			// the constructor.
			var acceptedChoice = new DecisionChoice(Game, "Politics.OfferVassalage.DemandedChoice", () => Accepted(targetFaction, demandingFaction, demandingCurrentLeader, GiveContext.Forced), new DecisionChoice.Config()
			{
				ParameterDictionary = new Dictionary<string, object>()
				{
					{ "ClaimingFaction", demandingFaction }
				},
				WeightCalculation = ClaimsDom.PressClaimDemand.GetCachedAcceptFixedDemandWeight("DemandVassalage", targetCurrentLeader, demandingCurrentLeader)
			});

			EmotionDom.AddEventEmotion(demandEvt, "Claims.DemandVassalageEmotion", targetCurrentLeader, ResponsibleParty.Solely(demandingCurrentLeader));
			ClaimsDom.PressClaimDemand.FixedDemand(demandEvt, demandingCurrentLeader, targetCurrentLeader,
				acceptedChoice, new ParamedScript(Game, " to become {his(0)} vassal", new object[] { demandingCurrentLeader }));
			Game.Events.CopyPresentationFromLastChild();
			Game.Events.CloseUpdate(demandHeaderEvt);
		}

		/// <summary>
		/// Makes offeringFaction, together with every faction of its league, part of
		/// targetFaction's league. Emotions and social-status events are attached to a single
		/// update.
		/// </summary>
		public void Accepted(Faction offeringFaction, Faction targetFaction, Character blamedCharacter, GiveContext context)
		{
			var offeringCurrentLeader = offeringFaction.GetCurrentLeader();
			var targetLegalLeader = targetFaction.GetLegalLeader();
			var targetCurrentLeader = targetFaction.GetCurrentLeader();

			var evt = Game.Events.OpenUpdate("Politics.VassalageOffer.AcceptedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			evt.SetLocation(offeringFaction.CapitalSystem);
			evt.AddRelatedCharacter(offeringCurrentLeader, MinimumImportance.Medium, "OfferingLeader");
			evt.AddRelatedCharacter(targetCurrentLeader, MinimumImportance.Medium, "TargetLeader");
			evt.SetParameter("Faction", offeringFaction);

			// The target must have a league before the moves below, because every move joins
			// targetFaction.League.
			if (targetFaction.League == null)
			{
				PoliticsDom.League.CreateNewLeague(targetFaction, null, true);
			}
			else
			{
				// Archons get an emotion carrying the league's system count before and after the
				// change. For example, with league factions of 4 and 3 systems and an offering
				// faction of 2 systems, the values are 7 and 9. Only the offering faction's own
				// systems are added.
				var targetLeagueExistingStatusValue = targetFaction.League.FactionList.Sum(f => f.SystemList.Count());
				var offeringFactionSystemCount = offeringFaction.SystemList.Count();
				foreach (var archon in targetFaction.League.GetArchons())
				{
					EmotionDom.AddEmotion(new FactionGainedEmotion(Game, evt, archon,
						ResponsibleParty.Solely(blamedCharacter),
						targetLeagueExistingStatusValue, targetLeagueExistingStatusValue + offeringFactionSystemCount));
				}
			}

			SocialStatusDom.AddEvent("Politics.FactionGainedStatusEvent", evt, targetCurrentLeader);

			// Only voluntary transfers create a weak master claim on the new vassal.
			if (context != GiveContext.Forced)
			{
				targetFaction.Get<Engine.Simulation.Claims.Components.FactionClaims>().AddMasterClaim(offeringFaction, ClaimStrength.Weak);
			}

			//Move everything
			if (offeringFaction.League != null)
			{
				// The faction list is copied with ToList, because each ChangeLeagueOfFaction call
				// changes the league being iterated. The league reference is kept so it can be
				// disbanded once it is empty.
				var existingTargetLeague = offeringFaction.League;
				foreach (var vassal in offeringFaction.League.FactionList.ToList())
				{
					CoreDom.EdgeChanges.ChangeLeagueOfFaction(vassal, targetFaction.League, true);
				}
				PoliticsDom.League.DisbandLeague(existingTargetLeague);
			}
			else
			{
				CoreDom.EdgeChanges.ChangeLeagueOfFaction(offeringFaction, targetFaction.League, true);
			}

			SocialStatusDom.AddEvent("Politics.BecomeVassalStatusEvent", evt, offeringCurrentLeader);

			//Ensure no moral consequence of aggression against masterFaction persists. aggression towards current/previous vassals, yes.
			if (context != GiveContext.Forced)
			{
				// Forced acceptance keeps the trespasses against the new master in place.
				PoliticsDom.ChangeMasterSubject.ForgiveTrespasses(targetCurrentLeader, offeringCurrentLeader);
			}

			// Closed last, so the emotions and status events added above stay attached to this
			// update.
			Game.Events.CloseUpdate(evt);
		}

		/// <summary>
		/// Creates a hidden update and gives the offering leader an emotion that names the target's
		/// leader as responsible.
		/// </summary>
		private void Refused(Faction offeringFaction, Faction targetFaction)
		{
			var offeringCurrentLeader = offeringFaction.GetCurrentLeader();
			var targetCurrentLeader = targetFaction.GetCurrentLeader();

			var evt = Game.Events.OpenUpdate("Politics.VassalageOffer.RefusedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			evt.SetLocation(targetFaction.CapitalSystem);
			evt.AddRelatedCharacter(targetCurrentLeader, "TargetLeader");
			evt.AddRelatedCharacter(offeringCurrentLeader, "OfferingLeader");
			if (offeringCurrentLeader.IsPlayerCharacter())
				evt.AddDescription(((DecisionFactorSum)OfferDecisionWeightList[0]).GetKeyOfLastLowestFactor());
			evt.IsHidden = true;

			EmotionDom.AddEventEmotion(evt, "Politics.VassalageOffer.RefusedEmotion", offeringCurrentLeader, new List<ResponsibleParty> { new ResponsibleParty(targetCurrentLeader) });
			Game.Events.CloseUpdate(evt);
		}

		/// <summary>
		/// The request counterpart of Refused. It reads the request weight list and gives the
		/// emotion to the requesting leader.
		/// </summary>
		private void RequestRefused(Faction requestingFaction, Faction targetFaction)
		{
			var requestingCurrentLeader = requestingFaction.GetCurrentLeader();
			var targetCurrentLeader = targetFaction.GetCurrentLeader();

			var evt = Game.Events.OpenUpdate("Politics.VassalageOffer.RequestRefusedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			evt.SetLocation(targetFaction.CapitalSystem);
			evt.AddRelatedCharacter(targetCurrentLeader, "TargetLeader");
			evt.AddRelatedCharacter(requestingCurrentLeader, "RequestingLeader");
			if (requestingCurrentLeader.IsPlayerCharacter())
				evt.AddDescription(((DecisionFactorSum)RequestDecisionWeightList[0]).GetKeyOfLastLowestFactor());
			evt.IsHidden = true;

			EmotionDom.AddEventEmotion(evt, "Politics.VassalageOffer.RequestRefusedEmotion", requestingCurrentLeader, new List<ResponsibleParty> { new ResponsibleParty(targetCurrentLeader) });
			Game.Events.CloseUpdate(evt);
		}

		#region ClaimPressing

		/// <summary>
		/// Only a MasterClaim qualifies. The actor must be the current leader of the claimed
		/// faction and able to offer vassalage to the claiming faction.
		/// </summary>
		bool IClaimPressingActionFactory.CanPressDirectly(Character actor, Claim claim)
		{
			var masterClaim = claim as MasterClaim;
			return masterClaim != null && actor.IsLeader() && actor.IsCurrent() &&
					actor.GetFaction() == masterClaim.ClaimedFaction && CanOffer(actor, masterClaim.ClaimingFaction);
		}

		/// <summary>
		/// The pressing actor is the one whose faction ends up as the vassal.
		/// </summary>
		Character IClaimPressingActionFactory.GetLoserIfPressedSuccessfully(Character actor, Claim claim)
		{
			return actor;
		}

		/// <summary>
		/// Expects a MasterClaim. The claimed faction becomes the claiming faction's vassal under
		/// the Forced context, weighted by AcceptClaimDemandWeight.
		/// </summary>
		DecisionChoice IClaimPressingActionFactory.GetAcceptDemandChoice(Character blamedCharacter, Character acceptingCharacter, Claim claim)
		{
			var masterClaim = claim as MasterClaim;
			return new DecisionChoice(Game, "Politics.OfferVassalage.DemandedChoice", () => Accepted(masterClaim.ClaimedFaction, masterClaim.ClaimingFaction, blamedCharacter, GiveContext.Forced), new DecisionChoice.Config()
			{
				ParameterDictionary = new Dictionary<string, object>()
				{
					{ "ClaimingFaction", masterClaim.ClaimingFaction }
				},
				WeightCalculation = AcceptClaimDemandWeight
			});
		}

		/// <summary>
		/// Uses the Gift context, so the weak master claim and the forgiveness of trespasses both
		/// apply.
		/// </summary>
		void IClaimPressingActionFactory.Champion(Character actor, Claim claim)
		{
			var masterClaim = claim as MasterClaim;
			Accepted(masterClaim.ClaimedFaction, masterClaim.ClaimingFaction, actor, GiveContext.Gift);
		}

		/// <summary>
		/// Championing this claim produces no moral acts.
		/// </summary>
		IEnumerable<MoralAct> IClaimPressingActionFactory.GetChampionMoralActs(Character actor, Claim claim)
		{
			return Enumerable.Empty<MoralAct>();
		}

		#endregion // ClaimPressing

	}
}
