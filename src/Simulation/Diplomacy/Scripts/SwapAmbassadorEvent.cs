/*
 * Runs an ambassador swap as a chain of decisions. Do checks CanSwapAmbassador and then gives the
 * sending house's ruler a decision. The decision lists each potential ambassador and, when
 * allowed, also offers to keep the current one. Picking a candidate runs SwapAmbassador, which
 * asks the receiving house's head to accept or refuse. Accepted returns the old ambassador and
 * installs the new one, while Refused records emotions. A per-thread CharacterList is filled by
 * GetPotentialAmbassadors and emptied after each use.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Roles.AI;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.AI;
using Telmetra.StarDynasties.Engine.Text;
namespace Telmetra.StarDynasties.Engine.Simulation.Diplomacy.Scripts { using System;
internal class SwapAmbassadorEvent
{
  /// <summary>
  /// Scratch list shared by CanSwapAmbassador and Do on the same thread. Each fills it through
  /// GetPotentialAmbassadors and empties it before use ends, so Do's nested call to
  /// CanSwapAmbassador leaves it empty for Do's own refill.
  /// </summary>
  [ThreadStatic]
  private static List<Character> CharacterList;
  private readonly Game Game;
  private readonly DiplomacyDom DiplomacyDom;
  private readonly VisibilityDom VisibilityDom;
  private readonly EmotionDom EmotionDom;
  private readonly MilitaryDom MilitaryDom;
  private readonly RolesDom RolesDom;
  private readonly ICalculationNode ChooseBetterAmbassadorWeight;
  private readonly ICalculationNode ChooseWorseAmbassadorWeight;
  private readonly List<ICalculationNode> AcceptSwapDecisionWeightList;
  public SwapAmbassadorEvent(Game game)
  {
    Game = game;
    DiplomacyDom = Game.Domains.Get<DiplomacyDom>();
    VisibilityDom = Game.Domains.Get<VisibilityDom>();
    EmotionDom = Game.Domains.Get<EmotionDom>();
    MilitaryDom = Game.Domains.Get<MilitaryDom>();
    RolesDom = Game.Domains.Get<RolesDom>();
    // Squares a product of four factors. The first is the mutual approval of actor and ambassador,
    // mapped from -2..2 to 0.5..1.5. The second is the target head's approval of the ambassador,
    // mapped from -1..1 to 0..2. The third is 1 when the actor's house has no diplomacy council
    // member, and otherwise diplomacy skill mapped to 1..2. The fourth is 0.1 for a secret
    // conspirator. For example, approvals of 0 and 0.5 with no council member give 1 × 1.5 × 1 × 1
    // = 1.5, and 1.5 squared is 2.25.
    ChooseBetterAmbassadorWeight = new Telmetra.StarDynasties.Engine.AI.CalculationTree.Square("Choose Better Ambassador (Square of)", new Multiply(new LinearMapClamp(new AdjSumMutualApprovals(Game, "Actor", "Ambassador"), -2f, 2f, 0.5f, 1.5f), new LinearMapClamp(new ApprovalTo(Game, "TargetHouseCurrentHead", "Ambassador"), -1f, 1f, 0f, 2f), new IfThenElse(delegate(Dictionary<string, object> c)
    {
      return RolesDom.GetCouncilMember(c.GetHouse("Actor"), HouseRole.Diplomacy) == null;
    }, new ConstantValue(1f), new LinearMapClamp(new SkillLevelInRoleCalc(Game, "Ambassador", HouseRole.Diplomacy), 0f, 1f, 1f, 2f)), new LinearMapClamp(new IsSecretConspiratorCalc(Game, "Ambassador", "Actor", "TargetHouseCurrentHead"), 0f, 1f, 1f, 0.1f)));
    // Favours less able envoys: skill 0 maps to 2 and skill 1 maps to 1. The target head's
    // approval still counts, from 0.5 to 1.5, and conspirators still drop to 0.1, before the
    // product is squared.
    ChooseWorseAmbassadorWeight = new Telmetra.StarDynasties.Engine.AI.CalculationTree.Square("Choose Worse Ambassador (Square of)", new Multiply(new LinearMapClamp(new ApprovalTo(Game, "TargetHouseCurrentHead", "Ambassador"), -1f, 1f, 0.5f, 1.5f), new LinearMapClamp(new SkillLevelInRoleCalc(Game, "Ambassador", HouseRole.Diplomacy), 0f, 1f, 2f, 1f), new LinearMapClamp(new IsSecretConspiratorCalc(Game, "Ambassador", "Actor", "TargetHouseCurrentHead"), 0f, 1f, 1f, 0.1f)));
    // The first entry sums four factors interleaved with three reason keys. These are a per-actor
    // random term in -0.1..0.1 and approval of the sending head mapped to -0.5..0.75. They also
    // include approval of the current ambassador mapped from 1 down to -1, so liking them lowers
    // the sum, and approval of the new one mapped to -1..1. With all approvals 0 and a random
    // input of 0.5, the sum is 0.125. Refused casts entry 0 back to DecisionFactorSum, so it must
    // stay first.
    AcceptSwapDecisionWeightList = new List<ICalculationNode>() {new DecisionFactorSum(Game, new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0f, 1f, -0.1f, 0.1f), "!Diplomacy.AcceptSwap.SuspiciousReason", new LinearMapClamp(new AdjApprovalTo(Game, "Actor", "SendingHead"), -1f, 1f, -0.5f, 0.75f), "!Diplomacy.AcceptSwap.LikeCurrentAmbassadorReason", new LinearMapClamp(new AdjApprovalTo(Game, "Actor", "CurrentAmbassador"), -1f, 1f, 1f, -1f), "!Diplomacy.AcceptSwap.DislikeNewAmbassadorReason", new LinearMapClamp(new AdjApprovalTo(Game, "Actor", "NewAmbassador"), -1f, 1f, -1f, 1f)), new ConstantValue(0.01f)};
  }
  /// <summary>
  /// Charged when a candidate is picked with both cost flags set. The player action refunds it
  /// before calling Do.
  /// </summary>
  public static readonly Cost StandardCost = Cost.AP_Small;
  public bool CanSwapAmbassador(Character actor, Character currentAmbassador)
  {
    return this.CanSwapAmbassador(actor, currentAmbassador, null) == VisibleValidity.Valid;
  }
  /// <summary>
  /// The checks run from cheapest to costliest. Missing characters, a non-current or non-ruling
  /// actor, a non-ambassador target or a house mismatch all hide the option. Only the lack of
  /// candidates shows it as invalid.
  /// </summary>
  public VisibleValidity CanSwapAmbassador(Character actor, Character currentAmbassador, LazyText invalidReason)
  {
    if (actor == null || currentAmbassador == null)
      return VisibleValidity.InvalidHide;
    if (!actor.IsCurrent() || !actor.IsRuler() || !currentAmbassador.IsAmbassador())
      return VisibleValidity.InvalidHide;
    if (actor.House != currentAmbassador.House)
      return VisibleValidity.InvalidHide;
    this.DiplomacyDom.GetPotentialAmbassadors(actor.House, ref CharacterList);
    // Writing the reason is optional, so the bool overload can pass null.
    if (CharacterList.Count == 0)
    {
      if (invalidReason != null)
        invalidReason.Append("There are no characters available that could be sent as ambassadors");
      return VisibleValidity.InvalidShow;
    }
    // Emptied before returning Valid so that Do, which calls this first, refills the list from
    // empty.
    CharacterList.Clear();
    return VisibleValidity.Valid;
  }
  public void Do(Character actor, Character currentAmbassador, bool applyCost, bool canKeepCurrent)
  {
    // The checks run again here because Do is reached both from the action and from the story
    // effect.
    if (!this.CanSwapAmbassador(actor, currentAmbassador))
      return;
    // This is the receiving house, whose head is both a weight input and the one who later accepts
    // or refuses.
    House house = actor.House.Get<HouseDiplomacy>().GetHouseAmbassadorSentTo(currentAmbassador);
    Character currentHead = house.GetCurrentHead();
    EventUpdate update = this.Game.Events.OpenUpdate("Diplomacy.SwapAmbassadorDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
    update.SetLocation(currentAmbassador.Location, null);
    update.AddRelatedCharacter(currentAmbassador, "CurrentAmbassador");
    update.SetParameter("TargetDomain", (object) house.GetDomain());
    // The decision belongs to the sending ruler, and TargetHouseCurrentHead supplies the name the
    // weight nodes read.
    Decision decision = new Decision(actor, null, new RefList()
    {
      {
        "TargetHouseCurrentHead",
        currentHead
      }
    });
    // A ratio below 0.6 means the actor is the weaker house. In that case every choice is scored
    // with the better-ambassador weights, which reward being liked and skilled. Otherwise the
    // worse-ambassador weights apply.
    bool actorIsWeaker = this.MilitaryDom.Heuristics.GetRelativeDomainStrength(actor.House, house, true, false, true) < 0.6f;
    if (canKeepCurrent)
    {
      // Keeping does nothing when chosen. It sets Ambassador to the current ambassador so the same
      // weights score staying against each candidate.
      decision.AddChoice(new DecisionChoice(this.Game, "Diplomacy.SwapAmbassador.BackChoice", () => { }, new DecisionChoice.Config()
      {
        DoNotFilter = true,
        ParameterDictionary = update.GetParameterDictionary(),
        ExtendContext = new RefList() { { "Ambassador", currentAmbassador } },
        WeightCalculation = actorIsWeaker ? this.ChooseBetterAmbassadorWeight : this.ChooseWorseAmbassadorWeight
      }));
    }
    // This refill is needed because CanSwapAmbassador emptied the list.
    this.DiplomacyDom.GetPotentialAmbassadors(actor.House, ref CharacterList);
    foreach (Character character in CharacterList)
    {
      Character potentialAmbassador = character;
      // Each candidate's choice captures its own candidate and, when picked, starts the acceptance
      // decision at the receiving house.
      decision.AddChoice(new DecisionChoice(this.Game, "Diplomacy.SwapAmbassador.PickChoice", () => this.SwapAmbassador(actor, currentAmbassador, house, potentialAmbassador), new DecisionChoice.Config()
      {
        Cost = applyCost && canKeepCurrent ? SwapAmbassadorEvent.StandardCost : Cost.Free,
        ParameterDictionary = new Dictionary<string, object>() { { "PotentialAmbassador", (object) potentialAmbassador } },
        RelatedCharacter = potentialAmbassador,
        SuggestedInfoList = new List<SuggestedInfo>()
        {
          new SuggestedInfo(currentHead),
          new SuggestedInfo(potentialAmbassador)
        },
        ExtendContext = new RefList() { { "Ambassador", potentialAmbassador } },
        WeightCalculation = actorIsWeaker ? this.ChooseBetterAmbassadorWeight : this.ChooseWorseAmbassadorWeight
      }));
    }
    // Emptied before closing, so the next use on this thread starts from an empty list.
    CharacterList.Clear();
    this.Game.Events.CloseAsDecision(update, decision, false);
  }
  /// <summary>
  /// Runs when a candidate is picked. It first makes the receiving head and the candidate mutually
  /// aware, then asks that head to accept or refuse.
  /// </summary>
  private void SwapAmbassador(Character actor, Character currentAmbassador, House targetHouse, Character newAmbassador)
  {
    Character currentHead = targetHouse.GetCurrentHead();
    this.VisibilityDom.EnsureMutualAwareness(currentHead, newAmbassador);
    EventUpdate update = this.Game.Events.OpenUpdate("Diplomacy.AcceptNewAmbassdorDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
    update.SetLocation(targetHouse.HomeSystem, null);
    update.AddRelatedCharacter(actor, "CurrentHead");
    update.AddRelatedCharacter(newAmbassador, "NewAmbassador");
    update.AddRelatedCharacter(currentAmbassador, "CurrentAmbassador");
    update.SetParameter("TargetDomain", (object) targetHouse.GetDomain());
    // The receiving head decides with the accept weights. SendingHead, CurrentAmbassador and
    // NewAmbassador are the names those factors read.
    Decision decision = new Decision(currentHead, this.AcceptSwapDecisionWeightList, new RefList()
    {
      {
        "SendingHead",
        actor
      },
      {
        "CurrentAmbassador",
        currentAmbassador
      },
      {
        "NewAmbassador",
        newAmbassador
      }
    });
    decision.AddChoice(new DecisionChoice(this.Game, "Diplomacy.SwapAmbassador.AcceptChoice", () => this.Accepted(actor, currentAmbassador, targetHouse, newAmbassador), new DecisionChoice.Config()
    {
      SuggestedInfoList = new List<SuggestedInfo>()
      {
        new SuggestedInfo(currentHead),
        new SuggestedInfo(newAmbassador)
      },
      TitleKey = "General.AcceptOffer"
    }));
    decision.AddChoice(new DecisionChoice(this.Game, "Diplomacy.SwapAmbassador.RefuseChoice", () => this.Refused(actor, currentAmbassador, targetHouse, newAmbassador), new DecisionChoice.Config()
    {
      SuggestedInfoList = new List<SuggestedInfo>()
      {
        new SuggestedInfo(currentHead),
        new SuggestedInfo(newAmbassador)
      },
      TitleKey = "General.RefuseOffer"
    }));
    this.Game.Events.CloseAsDecision(update, decision, false);
  }
  private void Accepted(
    Character actor,
    Character currentAmbassador,
    House targetHouse,
    Character newAmbassador)
  {
    Character currentHead = targetHouse.GetCurrentHead();
    EventUpdate update = this.Game.Events.OpenUpdate("Diplomacy.SwapAmbassador.AcceptedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
    update.SetLocation(targetHouse.HomeSystem, null);
    update.AddRelatedCharacter(actor, MinimumImportance.High, "CurrentHead");
    update.AddRelatedCharacter(currentAmbassador, MinimumImportance.Highest, "CurrentAmbassador");
    update.AddRelatedCharacter(newAmbassador, MinimumImportance.Highest, "NewAmbassador");
    update.AddRelatedCharacter(currentHead, MinimumImportance.Highest, null);
    update.SetParameter("TargetDomain", (object) targetHouse.GetDomain());
    // With MinimumTwo, the importance comes from the characters added above, each given High or
    // Highest as a minimum.
    update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
    // This is set before each of the two nested events, so both the return of the old ambassador
    // and the sending of the new one get the Replace edge.
    this.Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
    // The old ambassador is returned before the new one is accepted at the same house.
    this.DiplomacyDom.AmbassadorReturned(currentAmbassador, null);
    this.Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
    this.DiplomacyDom.SendAmbassadorEvent.SendAmbassadorAccepted(newAmbassador, targetHouse);
    this.Game.Events.CloseUpdate(update);
  }
  private void Refused(
    Character actor,
    Character currentAmbassador,
    House targetHouse,
    Character newAmbassador)
  {
    Character currentHead = targetHouse.GetCurrentHead();
    EventUpdate update = this.Game.Events.OpenUpdate("Diplomacy.SwapAmbassador.RefusedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
    update.SetLocation(targetHouse.HomeSystem, null);
    update.AddRelatedCharacter(currentHead, MinimumImportance.Highest, "TargetHead");
    update.AddRelatedCharacter(actor, MinimumImportance.Highest, "CurrentHead");
    update.AddRelatedCharacter(currentAmbassador, MinimumImportance.Highest, "CurrentAmbassador");
    update.AddRelatedCharacter(newAmbassador, MinimumImportance.Highest, "NewAmbassador");
    update.SetParameter("TargetDomain", (object) targetHouse.GetDomain());
    // Only a player sender is shown the reason, taken from the key of the lowest factor in the
    // last evaluation of the shared accept weights.
    if (actor.IsPlayerCharacter())
      update.AddDescription(((DecisionFactorSum) this.AcceptSwapDecisionWeightList[0]).GetKeyOfLastLowestFactor());
    // Both the refused sender and the rejected candidate get an emotion, each placing the full
    // blame on the receiving head.
    this.EmotionDom.AddEventEmotion(update, "DiplomacySys.AmbassadorRefusedEmotion", actor, ResponsibleParty.Solely(currentHead, 1f), 1f);
    this.EmotionDom.AddEventEmotion(update, "DiplomacySys.RefusedAsAmbassadorEmotion", newAmbassador, ResponsibleParty.Solely(currentHead, 1f), 1f);
    this.Game.Events.CloseUpdate(update);
  }
}
}
