/*
 * Applies a hypothetical rebellion of a subject against their master through CoreDom's masked node
 * and edge changes and WarDom.StartWarMasked, so rebellion negotiables can weigh utility against
 * that outcome. Mask does nothing unless the subject's master in the masked view is the given
 * master. It takes the leader path when the subject leads their masked faction, and the ruler path
 * otherwise. The leader path detaches the subject's faction or founds a new league with the league
 * factions guessed to follow. The ruler path creates a faction at the subject's home system, adds
 * the systems whose rulers are guessed to follow, and starts a war with the master's faction. The
 * guesses honour the sure-rebel and sure-loyalist lists before falling back to an approval,
 * kinship and punishable-crime heuristic.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables
{
    internal class MaskRulerOrLeaderRebellion
    {
        private readonly Game Game;

        private readonly CoreDom CoreDom;

        private readonly WarDom WarDom;

        private readonly MoralityDom MoralityDom;

        private readonly RelationshipsDom RelationshipsDom;

        private readonly KinshipDom KinshipDom;

        public MaskRulerOrLeaderRebellion(Game game)
        {
            Game = game;
            CoreDom = Game.Domains.Get<CoreDom>();
            WarDom = Game.Domains.Get<WarDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            KinshipDom = Game.Domains.Get<KinshipDom>();
        }

        public void Mask(Character subject, Character master, IList<Character> sureLoyalists = null, IList<Character> sureRebels = null)
        {
            if (CoreDom.MaskedTraversal.GetMaster(subject) != master)
                return;

            // The subject counts as a leader here only if they are the current leader of their own
            // faction in the masked view.
            if (CoreDom.MaskedTraversal.GetCurrentLeader(CoreDom.MaskedTraversal.GetFaction(subject)) == subject)
                MaskLeaderRebellion(subject, master, sureLoyalists, sureRebels);
            else
                MaskRulerRebellion(subject, master, sureLoyalists, sureRebels);
        }

        private void MaskLeaderRebellion(Character subject, Character master, IList<Character> sureLoyalists, IList<Character> sureRebels)
        {
            Faction subjectsFaction = subject.GetFaction();
            Faction masterFaction = master.GetFaction();
            League masterLeague = masterFaction.League;

            // The pooled list of followers is disposed when the using block ends.
            using (var additionalRebellingFactions = GuessAdditionalLeaderRebellionTerritory(subject, master, sureLoyalists, sureRebels))
            {
                // If no other faction follows, the subject's faction just leaves its league.
                // Otherwise a new league is created from the subject's faction and every follower
                // is moved into it.
                if (additionalRebellingFactions.Count == 0)
                {
                    CoreDom.MaskedEdgeChanges.ChangeLeagueOfFaction(subjectsFaction, null);
                }
                else
                {
                    // Spawn a brand new league
                    League newLeague = CoreDom.MaskedNodeChanges.CreateLeague(subjectsFaction);

                    // Reassign additional factions to the new league
                    for (int i = 0; i < additionalRebellingFactions.Count; i++)
                        CoreDom.MaskedEdgeChanges.ChangeLeagueOfFaction(additionalRebellingFactions[i], newLeague);
                }
            }

            // The war starts against the master's faction on both branches.
            WarDom.StartWarMasked(subjectsFaction, masterFaction);
        }

        private void MaskRulerRebellion(Character subject, Character master, IList<Character> sureLoyalists, IList<Character> sureRebels)
        {
            using (var additionalRebellingSystems = GuessAdditionalRulerRebellionTerritory(subject, master, sureLoyalists, sureRebels))
            {
                // Spawn independent faction
                Faction masterFaction = master.GetFaction();
                // The rebel faction is created from the subject's home system, which the territory
                // guess skips for that reason.
                Faction rebelFaction = CoreDom.MaskedNodeChanges.CreateFaction(subject.GetHomeSystem());

                // belongs to master's league for simplicity
                if (masterFaction.League != null && !masterFaction.IsMasterFaction())
                    CoreDom.MaskedEdgeChanges.ChangeLeagueOfFaction(rebelFaction, masterFaction.League);

                // Each guessed system is moved from the subject's faction to the rebel faction
                // before the war starts.
                for (int i = 0; i < additionalRebellingSystems.Count; i++)
                    CoreDom.MaskedEdgeChanges.ChangeFactionOfStarSystem(additionalRebellingSystems[i], rebelFaction);

                WarDom.StartWarMasked(rebelFaction, masterFaction);
            }
        }

        private PooledList<Faction> GuessAdditionalLeaderRebellionTerritory(Character subject, Character master, IList<Character> sureLoyalists, IList<Character> sureRebels)
        {
            Faction subjectsFaction = subject.GetFaction();
            League league = subjectsFaction.League;
            // The returned pooled list belongs to the caller, who must dispose it.
            var additionalRebellingFactions = PooledList<Faction>.Get(314);

            using (var socialDebts = PooledList<SocialDebt>.Get(100))
            {
                for (int i = 0; i < league.FactionList.Count; i++)
                {
                    Faction leagueFaction = league.FactionList[i];
                    // The subject's own faction and the league's master faction are never
                    // candidates.
                    if (leagueFaction == subjectsFaction || leagueFaction.IsMasterFaction())
                        continue;
                    Character leader = leagueFaction.GetCurrentLeader();

                    // Sure rebels are checked before sure loyalists, so a leader who appears in
                    // both lists counts as a rebel.
                    if (sureRebels != null && sureRebels.Contains(leader))
                    {
                        additionalRebellingFactions.Add(leagueFaction);
                        continue;
                    }

                    if (sureLoyalists != null && sureLoyalists.Contains(leader))
                        continue;

                    // socialDebts is cleared for each leader, so each total only counts that
                    // leader's own debts.
                    socialDebts.Clear();
                    MoralityDom.AppendCrimesThatCanBePunished(leader, master, socialDebts);

                    // The intention estimate is 0.5 plus the clamped debt term plus approval and
                    // kinship toward the master. For example, a total debt strength of 4 gives
                    // 4*0.125=0.5; with approval 0.2 and kinship 0 toward the master the estimate
                    // is 1.2, so the leader follows only if approval plus kinship toward the
                    // subject exceeds 1.2. A strongly negative total such as -16 gives -2, which
                    // is clamped to -1.
                    int socialDebtTotalStrength = 0;
                    for (int j = 0; j < socialDebts.Count; j++)
                    {
                        socialDebtTotalStrength += socialDebts[j].Strength;
                    }

                    // assume 'No' at first
                    float intentionEstimate = 0.5f + System.Math.Max(-1, socialDebtTotalStrength * 0.125f) +
                                              RelationshipsDom.GetApprovalTowards(leader, master) +
                                              KinshipDom.CalculateKinshipFactor(leader, master);

                    // As a proxy, assume both parties are using estimated intent, since we have no real knowledge of another's intent
                    //
                    // Make a 'guesstimate' to allow this mask to converge
                    if (RelationshipsDom.GetApprovalTowards(leader, subject) + KinshipDom.CalculateKinshipFactor(leader, subject) > intentionEstimate)
                        additionalRebellingFactions.Add(leagueFaction);
                }
            }

            // The caller owns this list and must dispose it.
            return additionalRebellingFactions;
        }

        private PooledList<StarSystem> GuessAdditionalRulerRebellionTerritory(Character subject, Character master, IList<Character> sureLoyalists, IList<Character> sureRebels)
        {
            Faction subjectsFaction = subject.GetFaction();
            StarSystem subjectsHomeSystem = subject.GetHomeSystem();
            // The returned pooled list belongs to the caller, who must dispose it.
            var additionalRebellingSystems = PooledList<StarSystem>.Get(314);

            using (var socialDebts = PooledList<SocialDebt>.Get(100))
            {
                for (int i = 0; i < subjectsFaction.SystemList.Count; i++)
                {
                    StarSystem subjectsSystem = subjectsFaction.SystemList[i];

                    // The subject's home system already seeds the rebel faction, and capital
                    // systems are never taken.
                    if (subjectsSystem == subjectsHomeSystem || subjectsSystem.IsCapitalSystem())
                        continue;

                    Character ruler = subjectsSystem.GetCurrentRuler();

                    // As in the leader guess, sure rebels win over sure loyalists when a ruler
                    // appears in both lists.
                    if (sureRebels != null && sureRebels.Contains(ruler))
                    {
                        additionalRebellingSystems.Add(subjectsSystem);
                        continue;
                    }

                    if (sureLoyalists != null && sureLoyalists.Contains(ruler))
                        continue;

                    socialDebts.Clear();
                    MoralityDom.AppendCrimesThatCanBePunished(ruler, master, socialDebts);

                    // This works like the leader guess, but debt strength is weighted twice as
                    // heavily: a total of 4 gives 4*0.25=1.0, so with zero approval and kinship
                    // toward the master a ruler follows only if approval plus kinship toward the
                    // subject exceeds 1.5.
                    int socialDebtTotalStrength = 0;
                    for (int j = 0; j < socialDebts.Count; j++)
                    {
                        socialDebtTotalStrength += socialDebts[j].Strength;
                    }

                    // assume 'No' at first
                    float intentionEstimate = 0.5f + System.Math.Max(-1, socialDebtTotalStrength * 0.25f) +
                                              RelationshipsDom.GetApprovalTowards(ruler, master) +
                                              KinshipDom.CalculateKinshipFactor(ruler, master);

                    // As a proxy, assume both parties are using estimated intent, since we have no real knowledge of another's intent
                    //
                    // Make a 'guesstimate' to allow this mask to converge
                    if (RelationshipsDom.GetApprovalTowards(ruler, subject) + KinshipDom.CalculateKinshipFactor(ruler, subject) > intentionEstimate)
                        additionalRebellingSystems.Add(subjectsSystem);
                }
            }

            // The caller owns this list and must dispose it.
            return additionalRebellingSystems;
        }
    }
}
