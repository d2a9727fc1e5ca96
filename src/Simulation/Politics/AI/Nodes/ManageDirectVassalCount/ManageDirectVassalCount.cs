/*
 * Lets a ruler with too many direct vassals choose among several ways to reduce them. The top
 * selector grows more urgent as the DirectVassalPenalty rises. Its options are to form a vassal
 * faction, gift a system, absorb a vassal or grant a vassal independence, plus a near-zero
 * fallback. Each option receives this selector as its parent, so its own utility can ask the
 * parent's Can… predicates whether that path is open. The absorb path walks the vassals that may
 * be asked to surrender and scores one negotiation request per vassal.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Nodes.ManageDirectVassalCount
{
	internal class ConsiderReducingDirectVassals : UtilitySelectorNode
	{
		private readonly bool AllowSimpleRequests;
		private PoliticsDom PoliticsDom;

		public ConsiderReducingDirectVassals(Game game, bool allowSimpleRequests = true) : base(game)
		{
			this.AllowSimpleRequests = allowSimpleRequests;
			// The politics domain is looked up once here, and the predicates below reuse it for
			// its vassal limit rules.
			this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
			this.Utility = new ThreePointMapClamp(new DirectVassalPenalty(this.Game, "Actor"), 0, 0.1f, 1f, 0, 0.5f, 1);
			this.AddChildNode(new FormOneVassalFaction(this.Game, this));
			this.AddChildNode(new GiftOneSystem(this.Game, this));
			this.AddChildNode(new AbsorbOneVassalFaction(this.Game, this));
			this.AddChildNode(new GrantOneVassalIndependence(this.Game, this));
			// With a utility of only 0.01, this fallback only matters when every real option
			// scores near zero.
			this.AddChildNode(new SuccessNode(game, "Can't Deal with Vassal Problem Right Now!", new ConstantValue(0.01f)));
		}

		public bool CanCreateMoreVassals(Dictionary<string, object> context)
		{
			var f = context.GetFaction("Actor");
			// Because && binds tighter than ||, a faction with no league passes on system count
			// alone. A league member must instead be the master with fewer vassals than the ideal.
			// The vassal count is FactionList minus one, which leaves out the master itself.
			// Example: 4 factions give 3 vassals, and an ideal of 4 gives true.
			return !f.IsVassalFaction() && f.SystemList.Count() > 4 && (f.League == null || f.IsMasterFaction() && f.League.FactionList.Count() - 1 < this.PoliticsDom.VassalLimit.GetIdealNumLeaders(f));
		}

		public bool CanGiftMoreSystems(Dictionary<string, object> context)
		{
			var f = context.GetFaction("Actor");
			// One system is set aside before comparing. With 6 systems and an ideal of 4, 5 > 4
			// gives true.
			return !f.IsVassalFaction() && f.SystemList.Count() - 1 > this.PoliticsDom.VassalLimit.GetIdealNumRulers(f);
		}

		public bool CanReabsorbMoreVassals(Dictionary<string, object> context)
		{
			var f = context.GetFaction("Actor");
			// IsMasterFaction is checked before f.League is dereferenced. Unlike
			// CanCreateMoreVassals, this count includes the master. With 5 factions and an ideal
			// of 4, absorbing is allowed, while creating more vassals is not.
			return !f.Get<FactionWars>().IsConsideredAtWarWithAny() && f.IsMasterFaction() &&
			       f.League.FactionList.Count() > this.PoliticsDom.VassalLimit.GetIdealNumLeaders(f);
		}

		public bool CanGrantMoreIndependence(Dictionary<string, object> context)
		{
			var f = context.GetFaction("Actor");
			// Independence is only an option when the penalty fraction is strictly above half.
			return this.PoliticsDom.VassalLimit.GetFractionPenalty(f) > 0.5f;
		}
	}

	internal class AbsorbOneVassalFaction : ForEachUtilitySelectorNode<Faction>
	{
		private readonly PoliticsDom PoliticsDom;

		public AbsorbOneVassalFaction(Game game, ConsiderReducingDirectVassals parent) : base(game, "VassalFaction", new AbsorbSpecificVassal(game))
		{
			this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
			// The constant utility of 1 applies only while the parent allows reabsorbing.
			this.Utility = new IfThenElse(c => parent.CanReabsorbMoreVassals(c), new ConstantValue(1));
			// This option, worth 0.1, lets the selector turn down every vassal it found.
			this.AddChildNode(new FailureNode(this.Game, "Better not reabsorb any system", new ConstantValue(0.1f)));
		}

		protected override IEnumerable<Faction> GetElements(Dictionary<string, object> context)
		{
			var f = context.GetCharacter("Actor");
			// Only vassal factions in the actor's league from which a surrender may be demanded
			// are listed. An actor without a league yields an empty sequence.
			return f.GetLeague()?.FactionList.Where(f1 => f1.IsVassalFaction()).Where(f1 => this.PoliticsDom.SurrenderFaction.CanDemand(f, f1)) ?? Enumerable.Empty<Faction>();
		}

		private class AbsorbSpecificVassal : ActionNode
		{
			public AbsorbSpecificVassal(Game game)
				: base(game,
					c =>
						new NegotiationAIAction(game, c.GetCharacter("Actor"), c.GetCharacter("VassalFaction"),
							SurrenderFactionNegotiable.Get(game, c.GetCharacter("VassalFaction"), c.GetCharacter("Actor"), NegotiableType.Request)))
			{
				var claims = game.Domains.Get<ClaimsDom>();
				// The nine factors are multiplied, so any zero gives zero. The product is then
				// squared: 0.5 becomes 0.25 and 2 becomes 4, which widens the gap between weak and
				// strong candidates.
				this.Utility = new Square(
					new Multiply(
						new ThreePointMapClamp(new AdjSumMutualApprovals(game, "Actor", "VassalFaction"), -2, 0, 2, 2, 1, 0),
						new LinearMapClamp(new AdjKinshipFactor(game, "Actor", "VassalFaction"), 0, 0.85f, 2, 1),
						new LinearMapClamp(new FactorPoliticalComfortHeuristic(this.Game, new AdjMoralStrength(game, claims.PressClaimDemand.DemandCrime, "Actor", "VassalFaction"), null, null, -0.2f, 0.2f, 0.6f, 3, 1, 0.25f), -2, 0, 0, 1),
						new ThreePointMapClamp(new FactorPoliticalComfortHeuristic(this.Game, new AdjChargedAgainst(game, "Actor", "VassalFaction"), null, null, -0.2f, 0.2f, 0.6f, 3, 1, 0.25f), -11, -1, 0f, 4, 1.5f, 1f),
						new LinearMapClamp(new PoliticalApprovalHeuristic(this.Game, "Actor", "VassalFaction"), -1, 1, 2, 0),
						new ThreePointMapClamp(
							new CalcPWC(game,
								new DomainMilitaryStrength(game, "Actor", false, false, "VassalFaction"),
								new DomainMilitaryStrength(game, "VassalFaction")),
							0.35f, 0.75f, 1f, 0, 1f, 2f
							),
						new ThreePointMapClamp(new InfrastructureLevelCalc(game, "VassalFaction"), 1, 5, 10, 0.8f, 1, 1.2f),
						new ThreePointMapClamp(new StepDistanceCalc("VassalFaction", "Actor"), 1, 4, 8, 1, 0.85f, 0.7f),
						new LinearMapClamp(new YearsSinceBecameMaster("VassalFaction", "Actor"), 0f, 2f, 0f, 1f)
					));
			}
		}
	}
}
