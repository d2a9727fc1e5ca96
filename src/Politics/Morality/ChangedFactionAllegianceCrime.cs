/*
 * Builds the single crime act for a vassal leader who takes their faction over to another faction.
 * The dictionary overload reads only "DestFaction" and forwards it. The typed overload makes the
 * vassal leader the actor and the legal archon the target, adds the destination leaders as
 * conspirators, adds a flat -5 rule and a -4 claim-mitigated rule over master claims, then applies
 * the kinship rule. destFaction is read directly throughout, so it must not be null.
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
    /// You have
    /// changed your allegiance
    /// to a new faction.
    /// </summary>
    internal class ChangedFactionAllegianceCrime : IMoralActFactory
    {
        private readonly Game Game;

        private readonly KinshipMoralRuleFactory KinshipMoralRuleFactory;

        public ChangedFactionAllegianceCrime(Game game)
        {
            Game = game;
            // Weight -4 matches the claim-mitigated rule rather than the flat -5 rule.
            KinshipMoralRuleFactory = new KinshipMoralRuleFactory(Game, -4);
        }

        public IEnumerable<MoralAct> GetMoralActs(
            Character actor,
            Character targetCharacter,
            Dictionary<string, object> parameterDictionary)
        {
            // Stays null when there is no dictionary or no such key, and the as cast yields null
            // for a value of another type.
            object destFaction = null;
            if (parameterDictionary != null)
            {
                parameterDictionary.TryGetValue("DestFaction", out destFaction);
            }
            return GetMoralActs(actor, targetCharacter, destFaction as Faction);
        }

        public IEnumerable<MoralAct> GetMoralActs(Character vassalCurrentLeader,
                                                  Character sourceLegalArchon,
                                                  Faction destFaction)
        {
            var moralAct = new MoralAct(Game,
                "Politics.ChangedFactionAllegianceCrime",
                MoralActType.Crime,
                vassalCurrentLeader, sourceLegalArchon);
            moralAct.AddConspirators(destFaction.LeaderList);
            moralAct.AddMoralRule(new MoralRule(Game,
                                                "Politics.DoNotChangeFactionAllegianceMoralRule",
                                                -5));
            // The faction being left is the vassal's current one. The active claim is the master
            // claim that the legal archon's faction holds over it, and the proposed claim is the
            // destination faction's master claim over it.
            Faction factionActuallyLeaving = vassalCurrentLeader.GetFaction();
            MasterClaim activeClaimOfThisFaction =
                sourceLegalArchon.GetFaction().Get<FactionClaims>().GetMasterAsMasterClaim(factionActuallyLeaving);
            MasterClaim proposedClaimOfThisFaction =
                destFaction.Get<FactionClaims>().GetMasterAsMasterClaim(factionActuallyLeaving);
            moralAct.AddMoralRule(new ClaimMitigatedMoralRule(Game, -4,
                                                              activeClaimOfThisFaction, proposedClaimOfThisFaction));

            KinshipMoralRuleFactory.ApplyIfRelevant(moralAct);
            return moralAct.Yield();
        }
    }
}
