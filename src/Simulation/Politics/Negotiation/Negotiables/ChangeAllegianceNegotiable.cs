/*
 * Defines a negotiation in which the actor's home star system passes to the target character's
 * faction. Get builds each instance, Initialize caches the domain objects that the other methods
 * read, and OnRelease drops them again. On acceptance the change is carried out through
 * PoliticsDom. AppendAcceptFactors first records a masked move of the home system to the target's
 * faction, then adds utility factors that depend on which character is deciding.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables
{
    class ChangeAllegianceNegotiable : Negotiable
    {
        CoreDom CoreDom;
        PoliticsDom PoliticsDom;
        CombatDom CombatDom;
        SocialStatusDom SocialStatusDom;
        RelationshipsDom RelationshipsDom;

        /// <summary>
        /// Returns a ready instance. The base Get supplies the object from the constructor
        /// delegate, InitializeNegotiable binds the game, key, parties and type, and both parties
        /// are set to receive its updates at Medium importance.
        /// </summary>
        public static ChangeAllegianceNegotiable Get(Game game, Character actor, Character targetCharacter, NegotiableType negType)
        {
            ChangeAllegianceNegotiable newNegotiable = Get(() => new ChangeAllegianceNegotiable());

            newNegotiable.InitializeNegotiable(game,
                "Politics.ChangeAllegianceNegotiable",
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

        protected ChangeAllegianceNegotiable()
            : base()
        {
            // The player's cost is the request action's FixedCost, so it does not depend on the
            // parties involved.
            PlayerActionCost = ChangeAllegianceRequestAction.FixedCost;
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
        /// Nulls the cached domains so a released instance holds no references to them; Initialize
        /// has to run again before any method that reads these fields is used.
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

        /// <summary>
        /// The second level names the other side's faction as seen by the player: the target's
        /// faction when the player is the actor, otherwise the actor's faction.
        /// </summary>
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
        /// Only the target gets moral acts on acceptance: the accepted-crime acts against the
        /// actor's current leader, concerning the actor's home system. Any other character gets the
        /// list back unchanged.
        /// </summary>
        public override IList<MoralAct> AppendAcceptMoralActs(Character character, IList<MoralAct> moralActList)
        {
            if (character == TargetCharacter)
            {
                foreach (MoralAct moralAct in PoliticsDom.ChangeAllegiance.ChangedAllegianceAcceptedCrime.GetMoralActs(TargetCharacter, Actor.GetCurrentLeader(), Actor.GetHomeSystem()))
                {
                    moralActList.Add(moralAct);
                }
            }

            return moralActList;
        }

        /// <summary>
        /// Only another ChangeAllegianceNegotiable counts as incompatible; every other negotiable
        /// type is allowed alongside this one.
        /// </summary>
        public override bool IsCompatibleExt(Negotiable other)
        {
            return !(other is ChangeAllegianceNegotiable);
        }

        public override void ExtendAccepted(EventUpdate update)
        {
            base.ExtendAccepted(update);

            // The actor's current leader, who is being left, is tied into the accepted update. The
            // MinimumTwo algorithm is set for that update.
            update.AddRelatedCharacter(Actor.GetCurrentLeader(), MinimumImportance.Medium);
            update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
        }

        /// <summary>
        /// The context is not used; only the two parties decide the change.
        /// </summary>
        public override void Accepted(GiveContext context)
        {
            PoliticsDom.ChangeAllegiance.ChangeAllegiance(Actor, TargetCharacter);
        }

        public override void AppendAcceptFactors(IList<IUtilityFactor> factorList, Character character)
        {
            StarSystem homeSystem = Actor.GetHomeSystem();
            Faction otherFaction = TargetCharacter.GetFaction();

            // The masked faction change is recorded before any factor is added, so factors that
            // read masked state are evaluated against the home system already belonging to the
            // target's faction.
            CoreDom.MaskedEdgeChanges.ChangeFactionOfStarSystem(homeSystem, otherFaction);

            // The actor weighs the crime of changing allegiance against their legal leader. Every
            // other character, the target included, weighs the accepted-crime acts against the
            // actor's current leader.
            if (character == Actor)
            {
                MoralityDom.MoralActUtilityFactor.AddTo(
                    factorList,
                    PoliticsDom.ChangeAllegiance.ChangedAllegianceCrime.GetMoralActs(Actor, Actor.GetLegalLeader(), otherFaction));
            }
            else
            {
                MoralityDom.MoralActUtilityFactor.AddTo(
                     factorList,
                     PoliticsDom.ChangeAllegiance.ChangedAllegianceAcceptedCrime.GetMoralActs(TargetCharacter, Actor.GetCurrentLeader(), homeSystem));
            }

            if (character == Actor)
            {
                PoliticsDom.MasterRelationshipUtilityFactor.AddTo(factorList, 1f);
            }

            CombatDom.SafetyOfHomeSystemUtilityFactor.AddTo(factorList, 1f);

            // Both the current leader and the intensity come from the system's present faction.
            // For example, a faction with 5 systems passes 5 and 4, meaning the faction goes from
            // 5 systems to 4 after losing this one.
            RelationshipsDom.HurtsOrHelpsUtilityFactor.AddTo(
                factorList,
                Actor.GetCurrentLeader(),
                "SystemLostEmotion",
                Emotions.FactionGainedEmotion.CalculateIntensityMultiplier(homeSystem.Faction.SystemList.Count, homeSystem.Faction.SystemList.Count - 1));

            // Only the target weighs the gain itself: ownership, territory, expansion and
            // vassal-limit factors for taking in the home system.
            if (character == TargetCharacter)
            {
                PoliticsDom.SystemOwnershipUtility.AddTo(factorList, homeSystem, SystemOwnershipUtility.TextType.GainLoss, otherFaction, 1f);
                PoliticsDom.DomainTerritoryUtility.AddTo(factorList, homeSystem, true, 1f);
                PoliticsDom.ExpansionOpportunityUtility.AddTo(factorList, 1f);
                PoliticsDom.VassalLimitUtilityFactor.AddTo(factorList, 1f);

                // Status for gaining a system counts only when the target's faction has no league,
                // or is in a league other than the actor's. A system coming from within the same
                // league adds no status.
                if (otherFaction.League == null || otherFaction.League != Actor.GetLeague())
                {
                    SocialStatusDom.SocialStatusUtilityFactor.AddTo(factorList, "Politics.SystemGainedStatusEvent", 1f);
                }
            }
        }
    }
}
