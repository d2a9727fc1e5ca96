/*
 * Adapts ClaimMitigatedMoralRule to the moral rule factory interface. It holds a game, a maximum
 * mitigatable strength and two delegates. For each act it resolves the defending and contesting
 * claims from the act's actor, target and parameters, then builds and attaches one rule.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Morality
{
	internal class ClaimMitigatedMoralRuleFactory : IMoralRuleFactory
	{
		private Game Game;

		private int MitigatableStrength;

		private Func<Character, Character, Dictionary<string, object>, Claim> GetDefendingClaim;

		private Func<Character, Character, Dictionary<string, object>, Claim> GetContestingClaim;

		public ClaimMitigatedMoralRuleFactory(Game game, int mitigatableStrength, Func<Character, Character, Dictionary<string, object>, Claim> getDefendingClaim, Func<Character, Character, Dictionary<string, object>, Claim> getContestingClaim)
		{
			Game = game;
			MitigatableStrength = mitigatableStrength;
			GetDefendingClaim = getDefendingClaim;
			GetContestingClaim = getContestingClaim;
		}

		public void ApplyIfRelevant(MoralAct act, Dictionary<string, object> parameterDictionary)
		{
			// Every call adds a rule, even when both delegates return null, which gives the
			// equal-claim name; the defending delegate runs first. A strength magnitude of 9 or
			// more makes the rule constructor throw.
			act.AddMoralRule(new ClaimMitigatedMoralRule(Game, MitigatableStrength, GetDefendingClaim(act.Actor, act.TargetCharacter, parameterDictionary), GetContestingClaim(act.Actor, act.TargetCharacter, parameterDictionary)));
		}
	}
}
