/*
 * Decides whether one character can champion a claim against a demand target, and carries out the
 * offer. CanOffer works through ordered checks that either hide the option, show it as invalid
 * with a reason, or allow it. When the offering character is also the target,
 * GetChampionActionName and Offer both pick the first pressing factory that can press directly, so
 * the shown name matches the action taken. Otherwise Offer opens an event and closes it as a
 * decision for the claim's controller, weighted by ChampionDecisionWeightList. Acceptance tracks
 * the champion and starts a dynamic demand against the target; refusal only records an event.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Scripts
{
    internal class OfferToChampion
    {
        public readonly ChampionMoralActFactory ChampionMoralActFactory;
        private readonly Game Game;
        private readonly ClaimsDom ClaimsDom;
        private readonly EmotionDom EmotionDom;

        /// <summary>
        /// Holds two nodes, a summed decision factor node and a constant 0.01. The factors read the
        /// context names Actor, OfferingCharacter and CurrentController; Offer supplies the last
        /// two through ExtendContext. The OfferingCharacter factors have rising output ranges, and
        /// the CurrentController ones have reversed ranges (1 to -1, 0.25 to -0.25, 0 to -0.5), so
        /// the same input pushes the sum in opposite directions for the two characters. The
        /// per-character random term's output range is 0.4 to 0.6.
        /// </summary>
        private List<ICalculationNode> ChampionDecisionWeightList;

        public OfferToChampion(Game game)
        {
            Game = game;
            ClaimsDom = Game.Domains.Get<ClaimsDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            ChampionMoralActFactory = new ChampionMoralActFactory(Game);
            ChampionDecisionWeightList = new List<ICalculationNode>
            {
                new DecisionFactorSum(Game,
                    new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0, 1, 0.4f, 0.6f), "!Claims.Champion.OfferingApprovalReason",
                    new LinearMapClamp(new AdjApprovalTo(game, "Actor", "OfferingCharacter"), -1.0f, 1.0f, -1.0f, 1.0f), "!Claims.Champion.ApprovalReason",
                    new LinearMapClamp(new ApprovalTo(game, "OfferingCharacter", "Actor"), -1.0f, 1.0f, -0.25f, 0.25f), "!Claims.Champion.KinshipReason",
                    new LinearMapClamp(new AdjKinshipFactor(game, "Actor", "OfferingCharacter"), 0, 0.85f, 0f, 0.5f), "!Claims.Champion.ControllerApprovalReason",
                    new LinearMapClamp(new AdjApprovalTo(game, "Actor", "CurrentController"), -1.0f, 1.0f, 1f, -1f), "!Claims.Champion.ControllerApprovalToMeReason",
                    new LinearMapClamp(new ApprovalTo(game, "CurrentController", "Actor"), -1.0f, 1.0f, 0.25f, -0.25f), "!Claims.Champion.ControllerIsKinReason",
                    new LinearMapClamp(new AdjKinshipFactor(game, "Actor", "CurrentController"), 0, 0.85f, 0f, -0.5f)),
                new ConstantValue(0.01f)
            };
        }

        /// <summary>
        /// invalidReason may be null. Order matters: null arguments and a controller championing
        /// its own claim are hidden before any reason text is written.
        /// </summary>
        public VisibleValidity CanOffer(Character champion, Character demandTarget, Claim claim, LazyText invalidReason)
        {
            if (champion == null ||
                demandTarget == null ||
                claim == null)
            {
                return VisibleValidity.InvalidHide;
            }
            if (champion == claim.ClaimantController)
            {
                return VisibleValidity.InvalidHide;
            }
            else if(claim.ClaimantController.Get<CharacterArrest>().IsUnderArrest)
            {
                if (invalidReason != null)
                {
                    invalidReason.Append("Cannot champion that claim because ", claim.ClaimantController, " is under arrest");
                }
                return VisibleValidity.InvalidShow;
            }
            else if (champion == demandTarget)
            {
                return ClaimsDom.Pressing.CanPressDirectly(claim, champion, invalidReason);
            }
            else if (champion.IsLeader() && demandTarget.IsLeader() &&
                champion.GetFaction().Get<FactionWars>().IsConsideredAtWarWith(demandTarget.GetFaction()))
            {
                return VisibleValidity.InvalidHide;
            }
            else if (!ClaimsDom.Pressing.CanDemand(claim, champion, demandTarget))
            {
                return VisibleValidity.InvalidHide;
            }
            else
            {
                return VisibleValidity.Valid;
            }
        }

        /// <summary>
        /// The first factory in ClaimPressingFactoryList that can press directly supplies the name,
        /// so list order decides. In every other case the name is "Claims.ChampionAction".
        /// </summary>
        public string GetChampionActionName(Character championingCharacter, Character potentiallyPressingCharacter, Claim claim)
        {
            if(championingCharacter == potentiallyPressingCharacter)
            {
                foreach(IClaimPressingActionFactory f in ClaimsDom.ClaimPressingFactoryList)
                {
                    if(f.CanPressDirectly(championingCharacter, claim))
                    {
                        return f.ChampionActionName;
                    }
                }
            }
            return "Claims.ChampionAction";
        }

        public void Offer(Character offeringCharacter, Character potentiallyPressingCharacter, Claim claim)
        {
            // Uses the same factory selection as GetChampionActionName. The claim is tracked
            // before the factory's Champion call. If no factory can press directly, the loop ends
            // and nothing happens.
            if (offeringCharacter == potentiallyPressingCharacter)
            {
                foreach(IClaimPressingActionFactory f in ClaimsDom.ClaimPressingFactoryList)
                {
                    if(f.CanPressDirectly(offeringCharacter, claim))
                    {
                        claim.TrackChampionedBy(offeringCharacter);
                        f.Champion(offeringCharacter, claim);
                        return;
                    }
                }
            }
            else
            {
                // The update's parameter dictionary is reused by the accept choice, so the choice
                // text sees the same Claim and characters.
                EventUpdate evSee = Game.Events.OpenUpdate("Claims.OfferToChampionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                evSee.SetLocation(offeringCharacter.Location);
                evSee.AddRelatedCharacter(offeringCharacter, "Character");
                evSee.AddRelatedCharacter(potentiallyPressingCharacter, "TargetCharacter");
                evSee.SetParameter("Claim", claim);

                // The decision belongs to the claim's controller, not to the character who would
                // be pressed.
                Decision evDecision = new Decision(claim.ClaimantController, ChampionDecisionWeightList);
                evDecision.AddChoice(new DecisionChoice(Game, "Claims.OfferAcceptChoice", () => OfferAccepted(offeringCharacter, potentiallyPressingCharacter, claim),
                        new DecisionChoice.Config
                        {
                            TitleKey = "General.AcceptOffer",
                            ParameterDictionary = evSee.GetParameterDictionary(),
                            ExtendContext = new RefList(){
                                { "CurrentController", claim.CurrentExerciser },
                                { "OfferingCharacter", offeringCharacter }
                            }
                        }));
                evDecision.AddChoice(new DecisionChoice(Game, "Claims.RefuseAcceptChoice", () => RefuseOffer(offeringCharacter, claim),
                        new DecisionChoice.Config
                        {
                            TitleKey = "General.RefuseOffer"
                        }));
                // The event closes as a decision. The choice lambdas capture Offer's arguments and
                // run OfferAccepted or RefuseOffer only once a choice is made.
                Game.Events.CloseAsDecision(evSee, evDecision);
            }
        }

        /// <summary>
        /// champion is the offering character and demandTarget the target passed to Offer. The
        /// claimant's emotion is assigned solely (weight 1.0) to the champion, and only after that
        /// event closes is the claim tracked and the demand started with the champion as demander.
        /// </summary>
        private void OfferAccepted(Character champion, Character demandTarget, Claim claim)
        {
            EventUpdate evCloseUpdate = Game.Events.OpenUpdate("Claims.ChampionOfferAccepted", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            evCloseUpdate.SetLocation(claim.ClaimantController.Location);
            evCloseUpdate.AddRelatedCharacter(claim.ClaimantController, MinimumImportance.Medium, "Claimant");
            evCloseUpdate.AddRelatedCharacter(champion, MinimumImportance.Medium, "Champion");
            evCloseUpdate.SetParameter("Claim", claim);
            EmotionDom.AddEventEmotion(evCloseUpdate, "Claims.ClaimChampionedEmotion", claim.ClaimantController,
                ResponsibleParty.Solely(champion, 1.0f));
            Game.Events.CloseUpdate(evCloseUpdate);

            claim.TrackChampionedBy(champion);
            ClaimsDom.PressClaimDemand.DynamicDemand(champion, demandTarget, claim, champion);
        }

        /// <summary>
        /// Refusal records an event naming the claim's current exerciser and changes no claim
        /// state.
        /// </summary>
        private void RefuseOffer(Character offeringCharacter, Claim claim)
        {
            EventUpdate evCloseUpdate = Game.Events.OpenUpdate("Claims.RefuseOfferUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            evCloseUpdate.SetLocation(claim.ClaimantController.Location);
            evCloseUpdate.AddRelatedCharacter(claim.ClaimantController, "Character");
            evCloseUpdate.AddRelatedCharacter(offeringCharacter, "OfferingCharacter");
            evCloseUpdate.SetParameter("Claim", claim);
            evCloseUpdate.SetParameter("CurrentController", claim.CurrentExerciser);
            Game.Events.CloseUpdate(evCloseUpdate);
        }
    }
}
