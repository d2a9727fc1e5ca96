/*
 * Runs the event in which one character proposes an illicit romance to another, who then decides
 * whether to accept. The constructor caches domains and builds the weight list once. Do opens a
 * hidden update, tags it with incest, difficulty and attitude descriptions, and closes it as a
 * decision for the asked character. Accepting starts the romance through the romance domain;
 * refusing opens a second hidden update carrying a refusal emotion.
 */
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.RomanceSys;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys
{
  internal class SuggestIllicitRomanceEvent
  {
    private Game Game;
    /// <summary>
    /// The first entry must stay the DecisionFactorSum, because Refused casts that element to read
    /// its lowest factor; the second entry is a constant 0.01.
    /// </summary>
    private List<ICalculationNode> SuggestDecisionWeightList;
    private PersonalDom Personal;
    private SecurityDom SecurityDom;
    private KinshipDom KinshipDom;
    private RelationshipsDom RelationshipsDom;

    public SuggestIllicitRomanceEvent(Game game)
    {
      this.Game = game;
      this.Personal = this.Game.Domains.Get<PersonalDom>();
      this.SecurityDom = this.Game.Domains.Get<SecurityDom>();
      this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
      this.RelationshipsDom = this.Game.Domains.Get<RelationshipsDom>();
      // Each reason key pairs with a clamped factor. Approval of the proposer has the widest band,
      // -1.4 to 0.6, and genetic distance can only subtract, between -0.9 and 0. Loving the
      // proposer adds 0.5, while lacking sexual attraction subtracts 0.5.
      this.SuggestDecisionWeightList = new List<ICalculationNode>()
      {
          new DecisionFactorSum(this.Game, new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0.0f, 1f, 0.0f, 0.2f), "!Romance.Suggest.RuleBreakerReason", new LinearMapClamp(new HasTrait<RuleBreaker>(this.Game, "Actor"), -1f, 1f, -0.2f, 0.2f), "!Romance.Suggest.SpouseApprovalReason", new LinearMapClamp(new AdjApprovalTo(this.Game, "Actor", "ActorSpouse"), -1f, 1f, -0.25f, 0.25f), "!Romance.Suggest.ApprovalReason", new LinearMapClamp(new AdjApprovalTo(this.Game, "Actor", "TargetCharacter"), -1f, 1f, -1.4f, 0.6f), "!Romance.Suggest.ContactReason", new LinearMapClamp(new Heuristics.ContactTo(this.Game, "Actor", "TargetCharacter"), 0.0f, 1f, -0.75f, 0.25f), "!Romance.Suggest.KinshipReason", new LinearMapClamp(new Heuristics.GeneticDistance(this.Game, "Actor", "TargetCharacter"), 2f, 10f, -0.9f, 0.0f), "!DecisionFactor.UnshownReason", new IfThenElse((IfThenElse.GetBooleanDelegateDef) (c => CoreEntityExtensions.GetCharacter((Dictionary<string, object>) c, "Actor").Get<Love>().LovedCharacter == CoreEntityExtensions.GetCharacter((Dictionary<string, object>) c, "TargetCharacter")), (CalculationNode) new ConstantValue(0.5f)), "!Romance.Suggest.AttractionReason", new IfThenElse((IfThenElse.GetBooleanDelegateDef) (c => !this.Personal.IsSexuallyAttractedTo(CoreEntityExtensions.GetCharacter(c, "Actor"), CoreEntityExtensions.GetCharacter(c, "TargetCharacter"))), (CalculationNode) new ConstantValue("Not Sexually Attracted", -0.5f))),
          new ConstantValue(0.01f)
      };
    }

    public void Do(Character actor, Character askedCharacter)
    {
      EventUpdate update = this.Game.Events.OpenUpdate("RomanceSys.SuggestIllicitRomanceDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      update.SetLocation(actor.Location, null);
      update.AddRelatedCharacter(actor, "Character");
      update.IsHidden = true;
      // Secret difficulty is Medium when both characters are at the same location and Easy
      // otherwise.
      update.SetParameter("SecretDifficulty", actor.Location == askedCharacter.Location ? SecurityDom.GetName(SecretDiscoveryDifficulty.Medium) : SecurityDom.GetName(SecretDiscoveryDifficulty.Easy));
      // Both the telemetry counter and the description record whether the proposal is at incest
      // distance.
      if (this.KinshipDom.IsIncestDistance(actor, askedCharacter))
      {
        this.Game.Telemetry.IncrementCounter("Romance", "Proposal.Incest");
        update.AddDescription("Incest");
      }
      else
        this.Game.Telemetry.IncrementCounter("Romance", "Proposal.NonIncest");
      // The asked character is made aware of the proposer before its approval is read.
      this.Game.Domains.Get<VisibilityDom>().EnsureAwarenessOf(askedCharacter, actor);
      float approvalTowards = this.RelationshipsDom.GetApprovalTowards(askedCharacter, actor);
      // Love for the proposer takes precedence over approval. Otherwise approval above 0.2 gives
      // Like, above -0.1 gives Neutral, and anything else gives Hate; for example, 0.1 gives
      // Neutral and exactly -0.1 gives Hate.
      if (askedCharacter.Get<Love>().LovedCharacter == actor)
        update.AddDescription("Love");
      else if ((double) approvalTowards > 0.200000002980232)
        update.AddDescription("Like");
      else if ((double) approvalTowards > -0.100000001490116)
        update.AddDescription("Neutral");
      else
        update.AddDescription("Hate");
      // The decision is built for the asked character, with the proposer bound as TargetCharacter
      // and the asked character's own spouse as ActorSpouse for the weight nodes.
      Decision decision = new Decision(askedCharacter, this.SuggestDecisionWeightList, new RefList()
      {
        {
          "TargetCharacter",
          actor
        },
        {
          "ActorSpouse",
          this.Game.Domains.Get<PersonalDom>().GetSpouse(askedCharacter)
        }
      });
      // Only the accept choice carries the update's parameters, which include SecretDifficulty.
      decision.AddChoice(new DecisionChoice(this.Game, "Romance.SuggestIllicitRomance.AcceptChoice", () => this.Game.Domains.Get<Telmetra.StarDynasties.Engine.RomanceSys.RomanceDom>().StartRomance(actor, askedCharacter), new DecisionChoice.Config()
      {
        SuggestedInfoList = new List<SuggestedInfo>()
        {
          new SuggestedInfo(actor),
          new SuggestedInfo(askedCharacter)
        },
        ParameterDictionary = update.GetParameterDictionary()
      }));
      decision.AddChoice(new DecisionChoice(this.Game, "Romance.SuggestIllicitRomance.RefuseChoice", () => this.Refused(actor, askedCharacter), new DecisionChoice.Config()
      {
        SuggestedInfoList = new List<SuggestedInfo>()
        {
          new SuggestedInfo(actor),
          new SuggestedInfo(askedCharacter)
        }
      }));
      // The choice lambdas capture actor and askedCharacter and run when a choice is taken, not
      // here.
      this.Game.Events.CloseAsDecision(update, decision, false);
    }

    private void Refused(Character character, Character askedCharacter)
    {
      EventUpdate eventUpdate = this.Game.Events.OpenUpdate("RomanceSys.IllicitRomanceRefusedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      eventUpdate.SetLocation(character.Location, null);
      eventUpdate.AddRelatedCharacter(character, "Character");
      eventUpdate.AddRelatedCharacter(askedCharacter, "AskedCharacter");
      // Only a player proposer is given a reason: the key of the lowest factor from the weight
      // sum's last evaluation.
      if (character.IsPlayerCharacter())
        eventUpdate.AddDescription(((DecisionFactorSum)this.SuggestDecisionWeightList[0]).GetKeyOfLastLowestFactor());
      eventUpdate.IsHidden = true;
      // The refused proposer receives the refusal emotion, with the asked character solely
      // responsible.
      this.Game.Domains.Get<EmotionDom>().AddEventEmotion(eventUpdate, "RomanceSys.IllicitRomanceRefusedEmotion", character, ResponsibleParty.Solely(askedCharacter, 1f), 1f);
      this.Game.Events.CloseUpdate(eventUpdate);
    }
  }
}
