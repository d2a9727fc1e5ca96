/*
 * Builds the single crime act for a ruler who moves their home system from a legal leader's
 * faction to another faction. The dictionary overload reads "DestFaction" and "DestLeaders" and
 * forwards them to the typed overload. That overload makes the ruler the actor and the legal
 * leader the target, and adds the destination leaders as conspirators. It then adds a flat -3 rule
 * and a claim-mitigated -3 rule, and lets the kinship factory add its rule when relevant.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Politics.Morality
{
    /// <summary>
    /// In your allegiance to your faction,
    /// you have changed
    /// an allegiance from your current ruler
    /// to one of this parameter's Archons
    /// (probably leaving your current faction).
    /// </summary>
    internal class ChangedAllegianceCrime : IMoralActFactory
    {
        private readonly Game Game;

        private readonly KinshipMoralRuleFactory KinshipMoralRuleFactory;

        public ChangedAllegianceCrime(Game game)
        {
            Game = game;
            // Built once per factory with weight -3, the same weight as both rules added to each
            // act.
            KinshipMoralRuleFactory = new KinshipMoralRuleFactory(Game, -3);
        }

        public IEnumerable<MoralAct> GetMoralActs(
            Character actor,
            Character targetCharacter,
            Dictionary<string, object> parameterDictionary)
        {
            // Both values stay null when there is no dictionary or the key is missing, and the as
            // casts below also turn a value of another type into null.
            object destFaction = null;
            object oldLeaders = null;
            if (parameterDictionary != null)
            {
                parameterDictionary.TryGetValue("DestFaction", out destFaction);
                parameterDictionary.TryGetValue("DestLeaders", out oldLeaders);
            }
            return GetMoralActs(actor, targetCharacter, destFaction as Faction, oldLeaders as IEnumerable<Character>);
        }

        public IEnumerable<MoralAct> GetMoralActs(
            Character currentRuler,
            Character sourceLegalLeader,
            Faction destFaction, IEnumerable<Character> destLeaders = null)
        {
            StarSystem ourSystem = currentRuler.GetHomeSystem();
            var moralAct = new MoralAct(Game,
                "Politics.ChangedAllegianceCrime",
                MoralActType.Crime,
                currentRuler, sourceLegalLeader);
            // Without an explicit list, the destination faction's LeaderList is used, so
            // destFaction must not be null on this path.
            if (destLeaders == null)
            {
                destLeaders = destFaction.LeaderList;
            }
            moralAct.AddConspirators(destLeaders);
            moralAct.AddMoralRule(new MoralRule(Game,
                                                "Politics.DoNotChangeAllegianceMoralRule",
                                                -3));
            // Both claims concern the ruler's home system: the one the legal leader's faction
            // holds over it now, and the one the destination faction would hold. The proposed
            // claim is null when there is no destination faction.
            Claim activeClaimOfThisSystem = sourceLegalLeader.GetFaction().Get<FactionClaims>().GetOwningClaim(ourSystem);
            Claim proposedClaimOfThisSystem = destFaction == null
                                                  ? null
                                                  : destFaction.Get<FactionClaims>().GetOwningClaim(ourSystem);
            moralAct.AddMoralRule(new ClaimMitigatedMoralRule(Game, -3, activeClaimOfThisSystem,
                                                              proposedClaimOfThisSystem));

            KinshipMoralRuleFactory.ApplyIfRelevant(moralAct);
            return moralAct.Yield();
        }
    }
}
