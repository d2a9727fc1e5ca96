/*
 * Runs the event in which the character passed as spouseOfHead asks the current head to have more
 * children, and applies the head's answer. The constructor caches the domains and a two-entry
 * weight list. IsValid screens a candidate, and Do opens an update, attaches a two-choice Decision
 * for the current head and closes the update as that decision. Accepting calls
 * ResolveToHaveMoreChildren for the head. Refusing runs Refuse, which records moral acts and an
 * emotion in its own update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Events
{
    class RequestToHaveMoreChildren
    {
        #region Fields

        private Game Game;
        private PersonalDom PersonalDom;
        private ChildrenDom ChildrenDom;
        private MoralityDom MoralityDom;
        private EmotionDom EmotionDom;
        /// <summary>
        /// Built once and passed to each Decision; Do adds accept first and refuse second, the same
        /// order as these entries.
        /// </summary>
        private List<ICalculationNode> RequestNextChildPermitDecisionWeights;

        #endregion

        #region Constructors

        public RequestToHaveMoreChildren ( Game game )
        {
            this.Game = game;
            this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
            this.ChildrenDom = this.Game.Domains.Get<ChildrenDom>();
            this.MoralityDom = this.Game.Domains.Get<MoralityDom>();
            this.EmotionDom = this.Game.Domains.Get<EmotionDom>();

            // The first weight multiplies three factors: approval of the bound 'HeadSpouse' mapped
            // from -1..1 to 0..1, a Tribal trait multiplier of 1.5 on 'Actor', and house comfort
            // mapped from 1..-1 onto 10..0.5. The comfort factor alone can swing the weight
            // twenty-fold. For example, full approval (1), a factor of 1 from the trait node and
            // the lowest comfort factor of 0.5 give 0.5, half the constant refuse weight of 1.
            this.RequestNextChildPermitDecisionWeights = new List<ICalculationNode>()
                                                         {
                                                             new Multiply (
                                                                           new LinearMapClamp(new AdjApprovalTo(this.Game, "Actor", "HeadSpouse"), -1, 1, 0, 1),
                                                                           new TraitToMultiplier<Tribal>(this.Game, "Actor", 1.5f),
                                                                           new LinearMapClamp(new HousePopulationComfort(this.Game), 1, -1, 10, 0.5f)
                                                                           ),
                                                             new ConstantValue(1)
                                                         };
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Makes the same checks as the permit request up to the fertility check, then also needs
        /// the spouse to pass IsCurrent and to share this character's House. The null check runs
        /// first, and GetSpouse is only reached after IsMarried has passed.
        /// </summary>
        public bool IsValid ( Character spouseOfHead )
        {
            return spouseOfHead != null
                   && spouseOfHead.IsAlive()
                   && !spouseOfHead.IsHead()
                   && this.PersonalDom.IsMarried(spouseOfHead)
                   && !spouseOfHead.Get<CharacterArrest>().IsUnderArrest
                   && !this.ChildrenDom.IsPermittedToHaveNextChild(spouseOfHead)
                   && this.ChildrenDom.CanHaveChildrenWithSpouse(spouseOfHead)
                   && this.PersonalDom.GetSpouse(spouseOfHead).IsCurrent()
                   && spouseOfHead.House == this.PersonalDom.GetSpouse(spouseOfHead).House;
        }

        public void Do(Character spouseOfHead)
        {
            Character currentHead = spouseOfHead.GetCurrentHead();

            EventUpdate decisionUpdate =
                this.Game.Events.OpenUpdate("ChildrenSys.RequestToHaveMoreChildrenDecisionUpdate",
                                            ContextWhileOpen.Normal,
                                            StoryAbstraction.TightDependent);
            decisionUpdate.SetLocation(spouseOfHead.Location, null);
            // The requester is tagged 'Spouse' here, while the refusal update tags the head as
            // 'Character'.
            decisionUpdate.AddRelatedCharacter(spouseOfHead, "Spouse");

            // The head decides, and 'HeadSpouse' is bound to the requester for the weight nodes.
            // Unlike the permit request, only the refuse choice carries moral outcomes, computed
            // now from the refused-request crime. The accept action acts on the head rather than
            // the requester, and both actions are lambdas deferred until the Decision invokes
            // them.
            Decision decision = new Decision(currentHead,
                                             this.RequestNextChildPermitDecisionWeights,
                                             new RefList { { "HeadSpouse", spouseOfHead } }
                                            ).AddChoice(new DecisionChoice(this.Game,
                                                                           "Children.RequestToHaveMoreChildren.AcceptChoice",
                                                                           new Action(() => ChildrenDom.PermitEventLogic.ResolveToHaveMoreChildren(currentHead)),
                                                                           new DecisionChoice.Config
                                                                           {
                                                                               SuggestedInfoList = new List<SuggestedInfo>
                                                                                                   {
                                                                                                       new SuggestedInfo(currentHead.House),
                                                                                                       new SuggestedInfo(spouseOfHead)
                                                                                                   },
                                                                               TitleKey = "General.AcceptRequest"
                                                                           }))
                                                        .AddChoice(new DecisionChoice(this.Game,
                                                                                      "Children.RequestToHaveMoreChildren.RefuseChoice",
                                                                                      new Action(() => this.Refuse(spouseOfHead)),
                                                                                      new DecisionChoice.Config
                                                                                      {
                                                                                          SuggestedInfoList = new List<SuggestedInfo>
                                                                                                              {
                                                                                                                  new SuggestedInfo(currentHead.House),
                                                                                                                  new SuggestedInfo(spouseOfHead)
                                                                                                              },
                                                                                          MoralActOutcomes = this.MoralityDom.GetOutcomes(ChildrenDom.RefusedNextChildRequestCrime.GetMoralActs(currentHead, spouseOfHead, null)),
                                                                                          TitleKey = "General.RefuseRequest"
                                                                                      }));
            // Closes the update opened above together with the Decision, instead of using
            // CloseUpdate.
            this.Game.Events.CloseAsDecision(decisionUpdate,
                                             decision);
        }

        /// <summary>
        /// Looks the head up again at refusal time rather than carrying it over from Do.
        /// </summary>
        private void Refuse(Character spouseOfHead)
        {
            Character currentHead = spouseOfHead.GetCurrentHead();

            // One importance serves both characters: Highest by default, lowered to High when any
            // moral act has a nonzero strength. For example, acts with strengths 0 and 0 leave it
            // at Highest, while any act at -2 gives High.
            MinimumImportance importance = MinimumImportance.Highest;

            IEnumerable<MoralAct> moralActs = ChildrenDom.RefusedNextChildRequestCrime.GetMoralActs(currentHead, spouseOfHead, null);
            if (moralActs.Any(a => a.Strength != 0))
                importance = MinimumImportance.High;



            EventUpdate refusedEvent = this.Game.Events.OpenUpdate("ChildrenSys.RequestToHaveMoreChildrenRefusedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            refusedEvent.SetLocation(spouseOfHead.Location, null);
            refusedEvent.AddRelatedCharacter(currentHead,
                                             importance,
                                             "Character");
            refusedEvent.AddRelatedCharacter(spouseOfHead,
                                             importance,
                                             null);

            // Moral acts and the emotion go onto the update before it is closed; the emotion
            // belongs to the requester, with the head solely responsible.
            this.MoralityDom.TriggerMoralActs(refusedEvent, moralActs);

            this.EmotionDom.AddEventEmotion(refusedEvent, "ChildrenSys.RefusedNextChildRequestEmotion", spouseOfHead, ResponsibleParty.Solely(currentHead));

            this.Game.Events.CloseUpdate(refusedEvent);
        }

        #endregion
    }
}
