/*
 * Two moral-act factories build a crime record for accepting a changed allegiance: the first for a
 * contested star system, the second for a contested faction. Each has a dictionary entry point
 * that unpacks optional parameters and forwards to a typed overload. That overload creates one
 * MoralAct, adds the rulers or leaders of the contested object as conspirators, and stacks
 * weighted moral rules with a claim rule comparing both sides. Kinship rules are applied last,
 * once the act carries all other rules.
 */
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Morality {
	/// <summary>
	/// When a Faction switches Allegiance, other nobles accepting the decision become Guilty of treason.
	/// </summary>
	internal class ChangedAllegianceAcceptedCrime : IMoralActFactory {
		private readonly Game Game;
		private readonly CoreDom CoreDom;
		/// <summary>
		/// Built once per factory with weight -2, the same weight as this act's base rule.
		/// </summary>
		private readonly KinshipMoralRuleFactory KinshipMoralRuleFactory;

		public ChangedAllegianceAcceptedCrime(Game game) {
			this.Game = game;
			this.CoreDom = this.Game.Domains.Get<CoreDom>();
			this.KinshipMoralRuleFactory = new KinshipMoralRuleFactory(this.Game, -2);
		}

		/// <summary>
		/// A null dictionary, a missing "ContestedSystem" key, or a value that is not a StarSystem
		/// all leave the system null through the `as` cast.
		/// </summary>
		public IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary) {
            object contestedSystemObj = null;
            if(parameterDictionary != null)
                parameterDictionary.TryGetValue("ContestedSystem", out contestedSystemObj);
            return this.GetMoralActs(actor, targetCharacter, contestedSystemObj as StarSystem);
		}

		public IEnumerable<MoralAct> GetMoralActs(Character acceptingCurrentLeader, Character sourceLegalLeader, StarSystem contestedSystem) {
			var moralAct = new MoralAct(this.Game, "Politics.ChangedAllegianceAcceptedCrime", MoralActType.Crime, acceptingCurrentLeader, sourceLegalLeader);
            // Conspirators are added only when a system is known; the act still gets its rules
            // without one.
            if (contestedSystem != null)
                moralAct.AddConspirators(contestedSystem.RulerList);
            moralAct.AddMoralRule(new MoralRule(this.Game, "Politics.DoNotAcceptChangeAllegianceMoralRule", -2));

			// we don't accept tha narcisism of letting others decide for ourselves what we do, never!
			if (CoreDom.Traversal.IsMaster(acceptingCurrentLeader, sourceLegalLeader))
				moralAct.AddMoralRule(new MoralRule(this.Game, "Politics.DoNotAcceptChangeAllegianceFromVassalMoralRule", -1));

			// The legal claim comes from the source leader's faction and the current claim from
			// the accepting leader's faction, both on the same system, and they are passed to the
			// rule in that order.
			var legalClaim = sourceLegalLeader.GetFaction().Get<FactionClaims>().GetOwningClaim(contestedSystem);
			var currentClaim = acceptingCurrentLeader.GetFaction().Get<FactionClaims>().GetOwningClaim(contestedSystem);
			moralAct.AddMoralRule(new ClaimMitigatedMoralRule(this.Game, -2, legalClaim, currentClaim));

			// Reads the tag from the actor's house, not from a parameter; the +3 outweighs the -2
			// base rule.
			if (moralAct.Actor.House.HasProcessTag("LeadingRulerRebellion"))
				moralAct.AddMoralRule(new MoralRule(this.Game, "Politics.LeadingRebellionExceptionMoralRule", 3));

			// Runs after every other rule has been added to the act.
			this.KinshipMoralRuleFactory.ApplyIfRelevant(moralAct, null);

			// Wraps the single act as a one-item sequence.
			return moralAct.Yield();
		}
	}

	/// <summary>
	/// When a House Head or Archon accetps changed allegiance, allegiance is taken from the originating Current leader and given to the accepting current leader.
	/// </summary>
	internal class ChangedFactionAllegianceAcceptedCrime : IMoralActFactory {
		private readonly Game Game;
		private readonly KinshipMoralRuleFactory KinshipMoralRuleFactory;

		public ChangedFactionAllegianceAcceptedCrime(Game game) {
			this.Game = game;
			// Weight -4 here matches this act's heavier base rule.
			this.KinshipMoralRuleFactory = new KinshipMoralRuleFactory(this.Game, -4);
		}

		public IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary) {
            object contestedFactionObj = null;
			object isLeadingLeaderRebellionObj = null;
            if(parameterDictionary != null) {
                parameterDictionary.TryGetValue("ContestedFaction", out contestedFactionObj);
				parameterDictionary.TryGetValue("IsLeadingLeaderRebellion", out isLeadingLeaderRebellionObj);
			}
			// A missing key gives false; a present value is unboxed to bool, so a stored non-bool
			// value throws InvalidCastException.
			bool isLeadingLeaderRebellion = isLeadingLeaderRebellionObj != null && (bool)isLeadingLeaderRebellionObj;
			return this.GetMoralActs(actor, targetCharacter, contestedFactionObj as Faction, isLeadingLeaderRebellion);
		}

		public IEnumerable<MoralAct> GetMoralActs(Character destCurrentLeader, Character sourceLegalArchon, Faction contestedFaction, bool isLeadingLeaderRebellion = false) {
			var moralAct = new MoralAct(this.Game, "Politics.ChangedFactionAllegianceAcceptedCrime", MoralActType.Crime, destCurrentLeader, sourceLegalArchon);
            if (contestedFaction != null)
                moralAct.AddConspirators(contestedFaction.LeaderList);
            moralAct.AddMoralRule(new MoralRule(this.Game, "Politics.DoNotAcceptChangeFactionAllegianceMoralRule", -4));

			var sourceFaction = sourceLegalArchon.GetFaction();
			var destFaction = destCurrentLeader.GetFaction();
			// Both claims are master claims over the same contested faction, one held by the
			// source faction and one by the destination faction.
			var sourceClaim = sourceFaction.Get<FactionClaims>().GetMasterAsMasterClaim(contestedFaction);
			var destClaim = destFaction.Get<FactionClaims>().GetMasterAsMasterClaim(contestedFaction);
			moralAct.AddMoralRule(new ClaimMitigatedMoralRule(this.Game, -4, sourceClaim, destClaim));

			// Unlike the system version, this exception comes from the caller's flag, and its +5
			// outweighs the -4 base rule.
			if (isLeadingLeaderRebellion)
				moralAct.AddMoralRule(new MoralRule(this.Game, "Politics.LeadingRebellionExceptionMoralRule", 5));

			this.KinshipMoralRuleFactory.ApplyIfRelevant(moralAct, null);

			return moralAct.Yield();
		}
	}
}
