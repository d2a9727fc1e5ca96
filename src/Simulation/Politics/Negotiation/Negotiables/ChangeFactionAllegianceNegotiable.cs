/*
 * Defines a negotiation in which the actor's whole faction leaves its league and joins the league
 * of the target character's faction. Get, Initialize and OnRelease follow the same build, cache
 * and clear cycle as the other negotiables. Acceptance runs the change through
 * PoliticsDom.ChangeFactionAllegiance. AppendAcceptFactors adds moral factors for the deciding
 * character, records masked league changes so that later factors see the actor's faction in the
 * target's league, and then adds territory and emotion factors split by role.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables
{
    class ChangeFactionAllegianceNegotiable : Negotiable
    {
        CoreDom CoreDom;
        PoliticsDom PoliticsDom;
        CombatDom CombatDom;
        SocialStatusDom SocialStatusDom;
        RelationshipsDom RelationshipsDom;

        /// <summary>
        /// Returns a ready instance bound to the game, key, parties and type, with both parties
        /// receiving its updates at Medium importance.
        /// </summary>
        public static ChangeFactionAllegianceNegotiable Get(Game game, Character actor, Character targetCharacter, NegotiableType negType)
        {
            ChangeFactionAllegianceNegotiable newNegotiable = Get(() => new ChangeFactionAllegianceNegotiable());

            newNegotiable.InitializeNegotiable(game,
                "Politics.ChangeFactionAllegianceNegotiable",
                actor,
                targetCharacter,
                negType);

            newNegotiable.ActorVisibility = MinimumImportance.Medium;
            newNegotiable.TargetVisibility = MinimumImportance.Medium;

            return newNegotiable;
        }

        public override string HelpTopic
        {
            get
            {
                return "rebellionbetrayal";
            }
        }

        protected ChangeFactionAllegianceNegotiable()
            : base()
        {
            // The player's cost is the fixed cost of ChangeFactionAllegianceRequestAction.
            PlayerActionCost = ChangeFactionAllegianceRequestAction.FixedCost;
        }

        public override void Initialize(Game game)
        {
            base.Initialize(game);

            CoreDom = Game.Domains.Get<CoreDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            CombatDom = Game.Domains.Get<CombatDom>();
            SocialStatusDom = Game.Domains.Get<SocialStatusDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
        }

        /// <summary>
        /// Nulls the cached domains; Initialize has to run before the instance is used again.
        /// </summary>
        protected override void OnRelease()
        {
            base.OnRelease();

            CoreDom = null;
            PoliticsDom = null;
            CombatDom = null;
            SocialStatusDom = null;
            RelationshipsDom = null;
        }

        public override string[] GetActionHierarchy()
        {
            if (Actor == Game.PlayerCharacter)
            {
                return new[] { "Politics - External", TargetCharacter.GetFaction().GetName(true) };
            }
            else
            {
                return new[] { "Politics - External", Actor.GetFaction().GetName(true) };
            }
        }

        /// <summary>
        /// Rejects pairing with negotiables that also move systems or factions between sides:
        /// system gifts, surrender, vassalage, and another faction-allegiance change. Any other
        /// type is allowed.
        /// </summary>
        public override bool IsCompatibleExt(Negotiable other)
        {
            return !(other is RevisedGiveSystemNegotiable) && !(other is ChangeFactionAllegianceNegotiable) && !(other is SurrenderFactionNegotiable) && !(other is VassalageNegotiable);
        }

        /// <summary>
        /// Unlike the single-system change, the actor also carries moral acts here: the crime
        /// against their legal archon in favour of the target's faction. Every other character gets
        /// the accepted-crime acts against the actor's legal archon concerning the actor's faction,
        /// with a false flag.
        /// </summary>
        public override IList<MoralAct> AppendAcceptMoralActs(Character character, IList<MoralAct> moralActList)
        {
            if (character == Actor)
            {
                foreach (MoralAct moralAct in PoliticsDom.ChangeFactionAllegiance.ChangedAllegianceCrime.GetMoralActs(Actor, Actor.GetLegalArchon(), TargetCharacter.GetFaction()))
                {
                    moralActList.Add(moralAct);
                }
            }
            else
            {
                foreach (MoralAct moralAct in PoliticsDom.ChangeFactionAllegiance.ChangedAllegianceAcceptedCrime.GetMoralActs(TargetCharacter, Actor.GetLegalArchon(), Actor.GetFaction(), false))
                {
                    moralActList.Add(moralAct);
                }
            }

            return moralActList;
        }

        public override void ExtendAccepted(EventUpdate update)
        {
            base.ExtendAccepted(update);

            // The actor's current archon, whom the faction is leaving, is tied into the accepted
            // update.
            update.AddRelatedCharacter(Actor.GetCurrentArchon(), MinimumImportance.Medium);
        }

        public override void Accepted(GiveContext context)
        {
            PoliticsDom.ChangeFactionAllegiance.ChangeAllegiance(Actor, TargetCharacter);
        }

        public override void AppendAcceptFactors(IList<IUtilityFactor> factorList, Character character)
        {
            Faction actorFaction = Actor.GetFaction();
            Faction otherFaction = TargetCharacter.GetFaction();

            if (character == Actor)
            {
                MoralityDom.MoralActUtilityFactor.AddTo(
                    factorList,
                    PoliticsDom.ChangeFactionAllegiance.ChangedAllegianceCrime.GetMoralActs(Actor, Actor.GetLegalArchon(), otherFaction));
            }
            else
            {
                MoralityDom.MoralActUtilityFactor.AddTo(
                     factorList,
                     PoliticsDom.ChangeFactionAllegiance.ChangedAllegianceAcceptedCrime.GetMoralActs(TargetCharacter, Actor.GetLegalArchon(), Actor.GetFaction(), false));
            }

            // If the target's faction has no league yet, a masked league is created around it.
            // This gives the actor's faction a league to join in the masked state.
            League actorFactionNewLeague = otherFaction.League;

            if (otherFaction.League == null)
            {
                actorFactionNewLeague = CoreDom.MaskedNodeChanges.CreateLeague(otherFaction);
            }

            // Moves the actor's faction into that league in masked state only; no real league
            // membership changes while the factors are being built.
            CoreDom.MaskedEdgeChanges.ChangeLeagueOfFaction(actorFaction, actorFactionNewLeague);

            // Only the actor weighs the relationship with their master.
            if (character == Actor)
            {
                PoliticsDom.MasterRelationshipUtilityFactor.AddTo(factorList, 1f);
            }

            CombatDom.SafetyOfHomeSystemUtilityFactor.AddTo(factorList, 1f);

            // The league's system collection is disposed after the count is read.
            using (var systemArray = actorFaction.League.GetSystems())
            {
            // The intensity compares the league's system count with that count minus the actor
            // faction's systems. For example, a league of 8 systems with 3 in the actor's faction
            // passes 8 and 5.
            RelationshipsDom.HurtsOrHelpsUtilityFactor.AddTo(
                factorList,
                Actor.GetCurrentArchon(),
                "FactionLostEmotion",
                Emotions.FactionGainedEmotion.CalculateIntensityMultiplier(systemArray.Count, systemArray.Count - actorFaction.SystemList.Count));
            }

            // The actor weighs only their own domain territory. Everyone else weighs the change in
            // territory and domain territory over the actor faction's systems, the vassal limit,
            // and the status of gaining a faction.
            if (character == Actor)
            {
                PoliticsDom.DomainTerritoryUtility.AddTo(factorList, true, 1f);
            }
            else
            {
                PoliticsDom.TerritoryChangeUtility.AddTo(factorList, actorFaction.SystemList, character);
                PoliticsDom.DomainTerritoryUtility.AddTo(factorList, actorFaction.SystemList, true, 1f);
                PoliticsDom.VassalLimitUtilityFactor.AddTo(factorList, 1f);

                SocialStatusDom.SocialStatusUtilityFactor.AddTo(factorList, "Politics.FactionGainedStatusEvent", 1f);
            }

            // Every deciding character weighs the expansion opportunity, whatever their role.
            PoliticsDom.ExpansionOpportunityUtility.AddTo(factorList, 1f);
        }
    }
}
