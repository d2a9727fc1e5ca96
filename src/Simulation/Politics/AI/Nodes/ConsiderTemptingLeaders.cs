/*
 * Decides whether, and whom, the acting faction tries to lure away from nearby leagues. Leagues
 * near the actor's faction, or near the actor's own league, are walked one by one and stored as
 * "TargetLeague". Within each league, the leaders of nearby non-master factions are scored as
 * "TargetLeader" candidates. Each candidate is weighed against a fixed option of doing nothing. A
 * chosen candidate becomes a ChangeFactionAllegianceRequestAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Nodes
{
	internal class ConsiderTemptingLeaders : ProbabilityNode
	{
		public ConsiderTemptingLeaders(Game game)
			: base(game, new ConsiderTemptingLeadersOfEachLeague(game))
		{
		}

		private class ConsiderTemptingLeadersOfEachLeague : ForEachSequenceNode<League>
		{
			public ConsiderTemptingLeadersOfEachLeague(Game game)
				: base(game,
					"TargetLeague",
					new ProbabilityNode(game, new ConsiderTemptingEachLeader(game)))
			{
				// Only an archon actor has a probability set for this step here, taken from a mean
				// time of 0.5.
				this.Utility = new IfThenElse(c => c.GetCharacter("Actor").IsArchon(),
					new Heuristics.ProbFromMTTH(0.5f));
			}

			protected override IEnumerable<League> GetElements(Dictionary<string, object> context)
			{
				var f = context.GetFaction("Actor");
				// Without a league, only the leagues near the actor's own faction are candidates.
				IEnumerable<League> list = f.Get<FactionProximity>().NearbyLeagueList;
				if (f.League != null)
				{
					// When the actor belongs to a league, leagues near the league are added, and
					// Distinct keeps a league close to both only once.
					list = f.Get<FactionProximity>().NearbyLeagueList.Concat(f.League.Get<LeagueProximity>().NearbyLeagueList).Distinct();
				}

				return list;
			}

			private class ConsiderTemptingEachLeader : ForEachUtilitySelectorNode<Character>
			{
				public ConsiderTemptingEachLeader(Game game)
					: base(game,
						"TargetLeader",
						new TemptLeader(game),
						stateIfEmpty: ExecutionState.Success)
				{
					// The politics domain supplies the crime used to judge the moral strength of
					// accepting a change of allegiance.
					var pol = this.Game.Domains.Get<PoliticsDom>();

					// The ten terms are summed and the sum is raised to the fourth power before
					// ProbFromMTTH turns it into a probability. A sum of 1.5 becomes about 5.06
					// and a sum of 0.5 becomes 0.0625, so small differences in the terms move the
					// result strongly.
					this.Utility =
						new Heuristics.ProbFromMTTH(1f,
							new Power(
								new Sum(
									new ICalculationNode[]
									{
										new ThreePointMapClamp(new PoliticalStanceCalc(this.Game, "Actor", "TargetLeague"), -1f, -0.35f, 1f, 0f, 1f, 2.5f),
										new ThreePointMapClamp(new FactorPoliticalComfortHeuristic(this.Game, new AdjMoralStrength(game, pol.ChangeFactionAllegiance.ChangedAllegianceAcceptedCrime, "Actor", "TargetLeague"), "Actor", null, -0.2f, 0.2f, 0.6f, 3, 1, 0.25f), -11, -1, 0f, 6f, 1f, 0),
										new ThreePointMapClamp(new FactorPoliticalComfortHeuristic(this.Game, new AdjChargedAgainst(game, "Actor", "TargetLeague"), null, null, -0.2f, 0.2f, 0.6f, 3, 1, 0.25f), -11, -1, 0f, -6f, -1, 0),
										new ThreePointMapClamp(new AdjSumMutualApprovals(this.Game, "Actor", "TargetLeague"), -2, -0.25f, 2, -2, 0, 2),
									    new AdjKinshipFactor(this.Game, "Actor", "TargetLeague"),
										new ThreePointMapClamp(new HasTrait<Proud>(this.Game,"Actor"),-1, 0, 1, 0.25f, 0f, -0.25f),
									    new ThreePointMapClamp(new HasTrait<Greedy>(this.Game,"Actor"),-1, 0, 1, 0.25f, 0f, -0.25f),
						                new ThreePointMapClamp(new HasTrait<Brave>(this.Game,"Actor"),-1, 0, 1, 0.125f, 0f, -0.125f),
						                new ThreePointMapClamp(new HasTrait<Cruel>(this.Game,"Actor"),-1, 0, 1, 0.125f, 0f, -0.125f),
										new ThreePointMapClamp(new RelativeDomainStrength(game, "Actor", "TargetLeague"), 0.35f, 0.5f, 0.6f, 2, 0.5f, 0),
									}),
								new ConstantValue(4f)));
					// This option is always present in the selector, with a constant utility of
					// 1.5, so every TemptLeader candidate competes against choosing to act on
					// none.
					AddChildNode(new SuccessNode(game, "Decide not to tempt any leader", new ConstantValue(1.5f)));
				}

				public override LazyText GetName(Dictionary<string, object> context)
				{
					return LazyText.Get("Consider Tempting Leaders of ", context.GetFaction("TargetLeague"), " (ForEachUtilitySelector, OnEmpty=Success)");
				}

				protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
				{
					var f = context.GetFaction("Actor");
					var vL = context.GetLeague("TargetLeague");
					var proximity = f.Get<FactionProximity>();
					var alProx = f.League?.Get<LeagueProximity>();
					// The league's master faction is never a target. Other factions qualify only
					// if they are near the actor's faction or the actor's league. When the actor
					// has no league, alProx is null and the ?? makes that second test false.
					return vL.FactionList.Where(f1 => f1 != vL.MasterFaction && (proximity.NearbyFactionList.Contains(f1) || (alProx?.NearbyFactionList.Contains(f1) ?? false))).Select(f1 => f1.GetCurrentLeader());
				}

				protected override void ModifyContext(Dictionary<string, object> context, Character element)
				{
					// The leader's faction is put into the context under its own key, so it stays
					// available next to "TargetLeader" during the action and its scoring.
					context["ContestedFaction"] = element.GetFaction();
				}

				private class TemptLeader : ActionIfPossibleNode
				{
					public TemptLeader(Game game) : base(game, c => new ChangeFactionAllegianceRequestAction(game, c.GetCharacter("Actor"), c.GetFaction("TargetLeader")))
					{

						// The three factors are multiplied. If any one of them maps to 0, the
						// candidate's utility is 0, whatever the other two are.
						this.Utility = new Multiply(
							new ThreePointMapClamp(new SumMutualApprovals(this.Game, "Actor", "TargetLeader"), -2, 0, 2, 0, 1, 10),
							new LinearMap(new AdjKinshipFactor(this.Game, "Actor", "TargetLeader"), 0, 1, 1, 4),
							new ThreePointMapClamp(new ApprovalTo(game, "TargetLeader", "TargetLeague"), -1, 0, 1, 4, 1, 0)
							);
					}
				}
			}
		}
	}
}
