/*
 * Runs the event in which a married, non-head house member asks the current head for permission to
 * have another child, and applies the head's answer. The constructor caches the domains and a
 * two-entry weight list once. IsValid screens a candidate for Do, which opens an event update,
 * attaches a two-choice Decision owned by the current head and closes the update as that decision.
 * Accepting calls the permit logic in ChildrenDom. Refusing runs Refuse, which opens a separate
 * update that triggers moral acts and an emotion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Events
{
    class RequestNextChildPermit
    {
        #region Fields

        private Game Game;
        private PersonalDom PersonalDom;
        private ChildrenDom ChildrenDom;
        private MoralityDom MoralityDom;
        private EmotionDom EmotionDom;
        /// <summary>
        /// Built once in the constructor and passed to every Decision; Do adds the accept choice
        /// first and the refuse choice second, the same order as these entries.
        /// </summary>
        private List<ICalculationNode> RequestNextChildPermitDecisionWeights;

        #endregion

        #region Constructors

        public RequestNextChildPermit ( Game game )
        {
            this.Game = game;
            this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
            this.ChildrenDom = this.Game.Domains.Get<ChildrenDom>();
            this.MoralityDom = this.Game.Domains.Get<MoralityDom>();
            this.EmotionDom = this.Game.Domains.Get<EmotionDom>();

            // The first weight multiplies three factors, each given an input range and then an
            // output range: the approval from -1..1 to 0..1, kinship from 0..1 to 0.1..1, and
            // house population comfort from 1..-1 to 4..0. 'HouseMember' is bound by the RefList
            // that Do passes. The second weight is a fixed 1. For example, factors of 0.5, 1 and 2
            // give 0.5 × 1 × 2 = 1, level with the constant.
            this.RequestNextChildPermitDecisionWeights = new List<ICalculationNode>()
                                                         {
                                                             new Multiply (
                                                                           new LinearMapClamp(new AdjApprovalTo(this.Game, "Actor", "HouseMember"), -1, 1, 0, 1),
                                                                           new LinearMapClamp(new AdjKinshipFactor(this.Game, "Actor", "HouseMember", false), 0, 1, 0.1f, 1),
                                                                           new LinearMapClamp(new HousePopulationComfort(this.Game), 1, -1, 4, 0)
                                                                           ),
                                                             new ConstantValue(1)
                                                         };
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Short-circuit order matters: the null check runs first, and GetSpouse is dereferenced
        /// only after IsMarried has passed. It rejects heads, characters under arrest, anyone
        /// already permitted a next child, couples who cannot have children together, and members
        /// whose spouse is a head.
        /// </summary>
        public bool IsValid ( Character actor )
        {
            return actor != null
                   && actor.IsAlive()
                   && !actor.IsHead()
                   && this.PersonalDom.IsMarried(actor)
                   && !actor.Get<CharacterArrest>().IsUnderArrest
                   && !this.ChildrenDom.IsPermittedToHaveNextChild(actor)
                   && this.ChildrenDom.CanHaveChildrenWithSpouse(actor)
                   && !this.PersonalDom.GetSpouse(actor).IsHead();
        }

        public void Do(Character actor)
        {
            Character currentHead = actor.GetCurrentHead();

            // The update is opened before the Decision is built and is closed together with it by
            // CloseAsDecision, not by CloseUpdate as in Refuse.
            EventUpdate decisionUpdate =
                this.Game.Events.OpenUpdate("ChildrenSys.RequestNextChildPermitDecisionUpdate",
                                            ContextWhileOpen.Normal,
                                            StoryAbstraction.TightDependent);
            decisionUpdate.SetLocation(actor.Location, null);
            decisionUpdate.AddRelatedCharacter(actor, "Character");

            // The current head decides, and the RefList binds 'HouseMember' to the actor for the
            // weight nodes. Moral outcomes for both choices are computed here, when the Decision
            // is built: favouritism acts for accepting and the refused-request crime for refusing.
            // The choice actions are lambdas over actor, deferred until the Decision invokes them.
            Decision decision = new Decision(currentHead,
                                             this.RequestNextChildPermitDecisionWeights,
                                             new RefList { { "HouseMember", actor } }
                                            ).AddChoice(new DecisionChoice(this.Game,
                                                                           "Children.RequestNextChildPermit.AcceptChoice",
                                                                           new Action(() => ChildrenDom.PermitEventLogic.HeadGrantsNextChildPermit(actor)),
                                                                           new DecisionChoice.Config
                                                                           {
                                                                               SuggestedInfoList = new List<SuggestedInfo>
                                                                                                   {
                                                                                                       new SuggestedInfo(actor.House),
                                                                                                       new SuggestedInfo(actor, typeof(FamilyPanel))
                                                                                                   },
                                                                               MoralActOutcomes = this.MoralityDom.GetOutcomes(ChildrenDom.PermitEventLogic.ChildPermissionFavoritismShaltNot.GetMoralActs(currentHead, actor)),
                                                                               TitleKey = "General.AcceptRequest"
                                                                           }))
                                                        .AddChoice(new DecisionChoice(this.Game,
                                                                                      "Children.RequestNextChildPermit.RefuseChoice",
                                                                                      new Action(() => this.Refuse(actor)),
                                                                                      new DecisionChoice.Config
                                                                                      {
                                                                                          SuggestedInfoList = new List<SuggestedInfo>
                                                                                                              {
                                                                                                                  new SuggestedInfo(actor.House),
                                                                                                                  new SuggestedInfo(actor, typeof(FamilyPanel))
                                                                                                              },
                                                                                          MoralActOutcomes = this.Game.Domains.Get<MoralityDom>().GetOutcomes(ChildrenDom.RefusedNextChildRequestCrime.GetMoralActs(currentHead, actor, null)),
                                                                                          TitleKey = "General.RefuseRequest"
                                                                                      }));
            this.Game.Events.CloseAsDecision(decisionUpdate,
                                             decision);
        }

        /// <summary>
        /// Looks the head up again from the character at refusal time instead of reusing the one
        /// from Do.
        /// </summary>
        private void Refuse(Character character)
        {
            Character currentHead = character.GetCurrentHead();

            MinimumImportance characterImportance = MinimumImportance.PlayerOnly;
            MinimumImportance currentHeadImportance = MinimumImportance.Highest;

            IEnumerable<MoralAct> moralActs = ChildrenDom.RefusedNextChildRequestCrime.GetMoralActs(currentHead, character, null);
            // The importances start at PlayerOnly and Highest; if any refused-request moral act
            // has a nonzero strength, they change to Highest and High respectively.
            if (moralActs.Any(a => a.Strength != 0))
            {
                currentHeadImportance = MinimumImportance.High;
                characterImportance = MinimumImportance.Highest;
            }

            EventUpdate refusedEvent = this.Game.Events.OpenUpdate("ChildrenSys.RequestNextChildPermitRefusedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            refusedEvent.SetLocation(character.Location, null);
            refusedEvent.AddRelatedCharacter(currentHead,
                                             characterImportance,
                                             null);
            refusedEvent.AddRelatedCharacter(character,
                                             currentHeadImportance,
                                             "Character");
            refusedEvent.AddRelatedCharacter(this.PersonalDom.GetSpouse(character), currentHeadImportance, "Spouse");

            // Moral acts and the emotion are attached while the update is still open; CloseUpdate
            // comes last.
            this.MoralityDom.TriggerMoralActs(refusedEvent, moralActs);

            // The refused character feels the emotion, and the head is named as solely
            // responsible.
            this.EmotionDom.AddEventEmotion(refusedEvent, "ChildrenSys.RefusedNextChildRequestEmotion", character, ResponsibleParty.Solely(currentHead));

            this.Game.Events.CloseUpdate(refusedEvent);
        }

        #endregion
    }
}
