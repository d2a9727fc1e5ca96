/*
 * Defines a war declaration as a threat from the actor's faction against the target's faction. The
 * moral acts of declaring war are computed once and cached. MakeThreat triggers those acts and
 * keeps their outcomes, and DoThreat passes the outcomes to WarDom when the war is actually
 * declared. The factors for carrying out the threat are built after a masked war start, so they
 * see the war as begun.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables
{
    class DeclareWarNegotiable : Negotiable
    {
        WarDom WarDom;
        CombatDom CombatDom;
        PoliticsDom PoliticsDom;
        /// <summary>
        /// These hold state shared across calls: ThreatActs is filled lazily by UpdateThreatActs,
        /// and ThreatOutcomes is set by MakeThreat for DoThreat to read. OnRelease clears both.
        /// </summary>
        IEnumerable<MoralAct> ThreatActs;
        IEnumerable<MoralActOutcome> ThreatOutcomes;

        /// <summary>
        /// Always builds the negotiable as a Threat; there is no type parameter.
        /// </summary>
        public static DeclareWarNegotiable Get(Game game, Character actor, Character targetCharacter)
        {
            DeclareWarNegotiable newNegotiable = Get(() => new DeclareWarNegotiable());

            newNegotiable.InitializeNegotiable(game,
                "Politics.DeclareWarNegotiable",
                actor,
                targetCharacter,
                NegotiableType.Threat);

            return newNegotiable;
        }

        protected DeclareWarNegotiable()
            : base()
        {
        }

        public override void Initialize(Game game)
        {
            base.Initialize(game);

            WarDom = Game.Domains.Get<WarDom>();
            CombatDom = Game.Domains.Get<CombatDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
        }

        protected override void OnRelease()
        {
            base.OnRelease();

            WarDom = null;
            CombatDom = null;
            PoliticsDom = null;
            ThreatActs = null;
            ThreatOutcomes = null;
        }

        public override string[] GetActionHierarchy()
        {
            if (Actor == Game.PlayerCharacter)
            {
                return new[] { "Military and War", TargetCharacter.GetFaction().GetName(true) };
            }
            else
            {
                return new[] { "Military and War", Actor.GetFaction().GetName(true) };
            }
        }

        /// <summary>
        /// The same cached acts are appended for any character; the character argument is not
        /// consulted.
        /// </summary>
        public override IList<MoralAct> AppendMakeThreatMoralActs(Character character, IList<MoralAct> moralActList)
        {
            UpdateThreatActs();

            foreach (MoralAct moralAct in ThreatActs)
            {
                moralActList.Add(moralAct);
            }

            return moralActList;
        }

        /// <summary>
        /// The outcomes come from triggering the cached acts on the decision update. DoThreat
        /// relies on this having run first; otherwise it passes null outcomes.
        /// </summary>
        public override void MakeThreat(EventUpdate demandDecisionUpdate)
        {
            base.MakeThreat(demandDecisionUpdate);

            UpdateThreatActs();

            ThreatOutcomes = this.MoralityDom.TriggerMoralActs(demandDecisionUpdate, ThreatActs);
        }

        /// <summary>
        /// Both sides are factions taken from the characters at the time of the call. The two null
        /// arguments match those given to DeclareWarCrime.GetMoralActs.
        /// </summary>
        public override void DoThreat()
        {
            WarDom.DeclareWar.Do(Actor.GetFaction(), TargetCharacter.GetFaction(), null, null, ThreatOutcomes);
        }

        /// <summary>
        /// Only the actor weighs the moral cost of making the threat.
        /// </summary>
        protected override void AppendMakeThreatFactors(IList<IUtilityFactor> factorList, Character character)
        {
            if (character == Actor)
            {
                UpdateThreatActs();

                MoralityDom.MoralActUtilityFactor.AddTo(factorList, ThreatActs);
            }
        }

        protected override void AppendDoThreatFactors(IList<IUtilityFactor> factorList, Character character)
        {
            // The war is started in masked state before any factor is added, so the safety,
            // territory and expansion factors are weighed as if the war had begun.
            WarDom.StartWarMasked(Actor.GetFaction(), TargetCharacter.GetFaction());

            CombatDom.SafetyOfHomeSystemUtilityFactor.AddTo(factorList, 1f);

            PoliticsDom.DomainTerritoryUtility.AddTo(factorList, true, 1f);

            PoliticsDom.ExpansionOpportunityUtility.AddTo(factorList, 1f);
        }

        /// <summary>
        /// Computes the acts once per instance; later calls reuse them until OnRelease sets the
        /// field back to null.
        /// </summary>
        private void UpdateThreatActs()
        {
            if (ThreatActs == null)
            {
                ThreatActs = WarDom.DeclareWarCrime.GetMoralActs(Actor.GetFaction(), TargetCharacter.GetFaction(), null, null, true);
            }
        }
    }
}
