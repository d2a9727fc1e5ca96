/*
 * A Threat negotiable in which the actor, a leader or a ruler, threatens to rebel against the
 * target character. UpdateThreatActs computes the threat's moral acts once from the leader- or
 * ruler-rebellion crime and caches them until OnRelease. MakeThreat triggers those acts and stores
 * their outcomes, which DoThreat passes on to LeaderRebellion.Rebel or RulerRebellion.Rebel. The
 * do-threat utility factors are gathered after the rebellion has been masked through
 * MaskRulerOrLeaderRebellion.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.SocialRank;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables
{
    /// <summary>
    /// For simplicity, a ruler may instead rebel against their leader.
    /// </summary>
    internal class RulerOrLeaderRebellionNegotiable : Negotiable
    {
        private PoliticsDom PoliticsDom;

        private CombatDom Combatdomain;

        private SocialRankDom SocialRankDom;

        /// <summary>
        /// Cached moral acts of the threat; null until UpdateThreatActs first runs, and reset on
        /// release.
        /// </summary>
        private IEnumerable<MoralAct> ThreatActs;

        /// <summary>
        /// Outcomes of triggering the threat acts; set by MakeThreat and handed to the rebellion in
        /// DoThreat, so they remain null if DoThreat runs without MakeThreat.
        /// </summary>
        private IEnumerable<MoralActOutcome> ThreatOutcomes;

        public static RulerOrLeaderRebellionNegotiable Get(Game game, Character actor, Character targetCharacter)
        {
            var rrn = DisposablePooledObject.Get<RulerOrLeaderRebellionNegotiable>(delegate { return new RulerOrLeaderRebellionNegotiable(); }, 128);
            rrn.InitializeNegotiable(game, "Politics.RulerOrLeaderRebellionNegotiable", actor, targetCharacter, NegotiableType.Threat);
            return rrn;
        }

        protected RulerOrLeaderRebellionNegotiable()
        {
        }

        public override void Initialize(Game game)
        {
            base.Initialize(game);
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            Combatdomain = Game.Domains.Get<CombatDom>();
            SocialRankDom = Game.Domains.Get<SocialRankDom>();
        }

        protected override void OnRelease()
        {
            base.OnRelease();

            PoliticsDom = null;
            Combatdomain = null;
            ThreatActs = null;
            ThreatOutcomes = null;
        }

        public override IList<MoralAct> AppendMakeThreatMoralActs(Character character, IList<MoralAct> moralActList)
        {
            // Makes sure the cached acts exist before they are enumerated.
            UpdateThreatActs();

            foreach (var moralAct in ThreatActs)
            {
                moralActList.Add(moralAct);
            }

            return moralActList;
        }

        public override void MakeThreat(EventUpdate demandDecisionUpdate)
        {
            base.MakeThreat(demandDecisionUpdate);
            UpdateThreatActs();
            // The triggered outcomes are kept so that the actual rebellion in DoThreat can refer
            // to them.
            ThreatOutcomes = MoralityDom.TriggerMoralActs(demandDecisionUpdate, ThreatActs);
        }

        public override void DoThreat()
        {
            // The leader-or-ruler test is the same one UpdateThreatActs uses, so the executed
            // rebellion matches the crime that was threatened.
            if (Actor.IsLeader())
            {
                PoliticsDom.LeaderRebellion.Rebel(Actor, null, true, ThreatOutcomes);
            }
            else
            {
                PoliticsDom.RulerRebellion.Rebel(Actor, null, Actor, ThreatOutcomes);
            }
        }

        protected override void AppendMakeThreatFactors(IList<IUtilityFactor> factorList, Character character)
        {
            // Only the threatening actor weighs the moral cost of making the threat.
            if (character != Actor)
                return;
            
            UpdateThreatActs();
            MoralityDom.MoralActUtilityFactor.AddTo(factorList, ThreatActs);
        }

        protected override void AppendDoThreatFactors(IList<IUtilityFactor> factorList, Character character)
        {
            // The rebellion is masked without any sure-loyalist or sure-rebel lists, so every
            // follower is guessed.
            PoliticsDom.MaskRulerOrLeaderRebellion.Mask(Actor, TargetCharacter);

            if (character == Actor)
            {
                SocialRankDom.RankUtilityFactor.AddTo(factorList, 1);
                PoliticsDom.MasterRelationshipUtilityFactor.AddTo(factorList, 1);
            }

            Combatdomain.SafetyOfHomeSystemUtilityFactor.AddTo(factorList, 1);
            PoliticsDom.DomainTerritoryUtility.AddTo(factorList, true, 1);
            PoliticsDom.ExpansionOpportunityUtility.AddTo(factorList, 1);
        }

        private void UpdateThreatActs()
        {
            // The acts are computed once per pooled use; only OnRelease resets them.
            if (ThreatActs != null)
                return;

            // When the target is acting, the crime is counted against the legal head of the
            // target's house rather than the target.
            var legalTarget = TargetCharacter.IsActing() ? TargetCharacter.House.LegalHead : TargetCharacter;

            if (Actor.IsLeader())
            {
                ThreatActs = PoliticsDom.LeaderRebellion.LeaderRebellionCrime.GetMoralActs(Actor, legalTarget, null, true);
            }
            else
            {
                ThreatActs = PoliticsDom.RulerRebellion.RulerRebellionCrime.GetMoralActs(Actor, legalTarget, null, true);
            }
        }
    }
}
