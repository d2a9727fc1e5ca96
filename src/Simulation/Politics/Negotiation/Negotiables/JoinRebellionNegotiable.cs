/*
 * A Request negotiable about joining a rebellion by the target character against the master
 * faction of the target's league. Instances come from a pool through Get, which records the master
 * faction (the only persisted field) and fills lists of characters already known to stay loyal or
 * to rebel. OnRelease empties those lists and drops the domain references so the pooled object can
 * be reused, and Initialize fetches the domains again. Before adding utility factors, both the
 * accept and the refuse paths run a masked rebellion through
 * PoliticsDom.MaskRulerOrLeaderRebellion, counting the actor as a rebel on accept and as a
 * loyalist on refuse. Acceptance and refusal are forwarded to PoliticsDom.LeaderRebellion.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables
{
    internal class JoinRebellionNegotiable : Negotiable
    {
        private PoliticsDom PoliticsDom;

		private CombatDom CombatDom;

        [PersistableField] private Faction MasterFaction;

        /// <summary>
        /// Characters whose side is already known; the masked rebellion takes them as fixed instead
        /// of guessing their intent. Both lists are cleared on release.
        /// </summary>
        private List<Character> SureLoyalists = new List<Character>();
		private List<Character> SureRebels = new List<Character>();

		public static JoinRebellionNegotiable Get(Game game, Character actor, Character targetCharacter,
            IList<Character> sureLoyalists, IList<Character> sureRebels)
        {
            // Instances are pooled with a capacity of 128. The delegate creates a new instance
            // when the pool is empty, because the constructor is protected.
            var jrn = DisposablePooledObject.Get<JoinRebellionNegotiable>(delegate { return new JoinRebellionNegotiable(); }, 128);
			jrn.InitializeNegotiable(game, "Politics.JoinRebellionNegotiable", actor, targetCharacter, NegotiableType.Request);
		    // Entries are added into this instance's own lists, which stay owned by the negotiable
		    // until OnRelease clears them.
		    MemoryHelper.AddFromList(jrn.SureLoyalists, sureLoyalists);
		    MemoryHelper.AddFromList(jrn.SureRebels, sureRebels);

            var targetFaction = targetCharacter.GetFaction();
            // The master faction is fixed at creation from the target's faction, and it feeds
            // equality, hashing and the text dictionary.
            jrn.MasterFaction = targetFaction.GetMasterFaction();
            return jrn;
        }

        public override bool ShowRefusedUpdate
        {
            get { return false; }
        }

        protected JoinRebellionNegotiable()
        {
        }


        
        public override bool Equals(object obj)
        {
            // The cast only runs after base.Equals has returned true, because && short-circuits.
            return base.Equals(obj) && ((JoinRebellionNegotiable)obj).MasterFaction == MasterFaction;
        }

        public override int GetHashCode()
        {
            var hash = base.GetHashCode();

            // A null master faction leaves the base hash unchanged. Otherwise it is mixed in with
            // the usual multiply-by-23 step.
            if (MasterFaction != null)
                hash = hash * 23 + MasterFaction.GetHashCode();

            return hash;
        }

        public override void Initialize(Game game)
        {
            base.Initialize(game);
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
			CombatDom = Game.Domains.Get<CombatDom>();
		}

        protected override void OnRelease()
        {
            base.OnRelease();

            PoliticsDom = null;
			CombatDom = null;
            SureLoyalists.Clear();
            SureRebels.Clear();
        }

        /// <summary>
        /// This negotiable cannot share a deal with a vassalage or surrender-faction negotiable; it
        /// is compatible with everything else.
        /// </summary>
        public override bool IsCompatibleExt(Negotiable other)
        {
            if (other is VassalageNegotiable)
                return false;

            if (other is SurrenderFactionNegotiable)
                return false;

            return true;
        }

        protected override void PopulateTextGenerationDictionary(Dictionary<string, object> textDictionary)
        {
            base.PopulateTextGenerationDictionary(textDictionary);
            textDictionary["MasterFaction"] = MasterFaction;
        }

        public override IList<MoralAct> AppendAcceptMoralActs(Character character, IList<MoralAct> moralActList)
        {
            // Only the actor's acceptance carries moral acts: the changed-allegiance crime against
            // the legal archon of the actor's faction, in favour of the target's faction.
            if (character == Actor)
            {
                var legalLeader = Actor.GetFaction().GetLegalArchon();

                foreach (var act in PoliticsDom.ChangeFactionAllegiance.ChangedAllegianceCrime.GetMoralActs(Actor,legalLeader, TargetCharacter.GetFaction()))
                {
                    moralActList.Add(act);
                }
            }
            return moralActList;
        }

        public override void Accepted(GiveContext context)
        {
            PoliticsDom.LeaderRebellion.JoinRebellion();
        }

        public override void Refused()
        {
            PoliticsDom.LeaderRebellion.RefuseToJoinRebellion();
        }


		public override void AppendAcceptFactors(IList<IUtilityFactor> factorList, Character character)
		{
            Faction currentFaction = Actor.GetFaction();
            Faction targetFaction = TargetCharacter.GetFaction();
            Faction masterFaction = targetFaction.League.MasterFaction;
            Character currentLeaderInMasterFaction = masterFaction.GetCurrentLeader();
            Character legitRulerOfFaction = currentFaction.GetLegalArchon();

            // The actor is counted as a sure rebel only for this mask and removed right after, so
            // the list keeps just the entries passed to Get. Mask changes nothing unless the
            // target's master is the current leader of the master faction.
            SureRebels.Add(Actor);
		    PoliticsDom.MaskRulerOrLeaderRebellion.Mask(TargetCharacter, currentLeaderInMasterFaction, SureLoyalists, SureRebels);
		    SureRebels.Remove(Actor);

		    // The actor weighs the master relationship and the allegiance crime; the target weighs
		    // territory and expansion. Every evaluating character also weighs home-system safety.
		    if (character == Actor)
		    {
		        PoliticsDom.MasterRelationshipUtilityFactor.AddTo(factorList, 1);

				MoralityDom.MoralActUtilityFactor.AddTo(factorList,
				    PoliticsDom.ChangeFactionAllegiance.ChangedAllegianceCrime.GetMoralActs(Actor, legitRulerOfFaction, targetFaction));
			}
		    else if (character == TargetCharacter)
		    {
                PoliticsDom.DomainTerritoryUtility.AddTo(factorList, true, 1);
		        PoliticsDom.ExpansionOpportunityUtility.AddTo(factorList, 1);
            }

		    CombatDom.SafetyOfHomeSystemUtilityFactor.AddTo(factorList, 1);
        }

		protected override void AppendRefuseFactors(IList<IUtilityFactor> factorList, Character character)
        {
            Character currentLeaderInMasterFaction = TargetCharacter.GetFaction().League.MasterFaction.GetCurrentLeader();
            // The refusal side masks the same rebellion with the actor held loyal instead, and
            // removes the actor again afterwards.
            SureLoyalists.Add(Actor);
            PoliticsDom.MaskRulerOrLeaderRebellion.Mask(TargetCharacter, currentLeaderInMasterFaction, SureLoyalists, SureRebels);
            SureLoyalists.Remove(Actor);

            // These are the same factors as acceptance, except that the actor adds no moral-act
            // factor when refusing.
            if (character == Actor)
            {
                PoliticsDom.MasterRelationshipUtilityFactor.AddTo(factorList, 1);
            }
            else if (character == TargetCharacter)
            {
                PoliticsDom.DomainTerritoryUtility.AddTo(factorList, true, 1);
                PoliticsDom.ExpansionOpportunityUtility.AddTo(factorList, 1);
            }

            CombatDom.SafetyOfHomeSystemUtilityFactor.AddTo(factorList, 1);
        }
    }
}
