/*
 * Runs marriage and divorce events between characters of the simulated houses. PetitionMarriage
 * turns a proposed match into a decision for the offering head, scored by one of two calculation
 * trees built in the constructor. Its accept choice leads to Marriage, which checks both spouses,
 * may move the minor spouse into the dominant spouse's house, marries them, and triggers moral
 * acts from IncestMarriageCrimes and emotions. Marriage then queues a gathering whose size depends
 * on how important each spouse is. ProposeDivorce and RequestDivorce likewise open decisions whose
 * accept choice calls Divorce. The event methods share one pattern: open an event update, attach
 * characters and parameters, then close it as a decision or as a plain update.
 */
namespace Telmetra.StarDynasties.Engine {
  using Telmetra.StarDynasties.Engine.AI.CalculationTree;
  using Telmetra.StarDynasties.Engine.ChildrenSys;
  using Telmetra.StarDynasties.Engine.Claims.AI;
  using Telmetra.StarDynasties.Engine.Evaluator;
  using Telmetra.StarDynasties.Engine.Marriage;
  using Telmetra.StarDynasties.Engine.Memory;
  using Telmetra.StarDynasties.Engine.Memory.Collections;
  using Telmetra.StarDynasties.Engine.Politics.AI;
  using Telmetra.StarDynasties.Engine.Roles.AI;
  using Telmetra.StarDynasties.Engine.Simulation.Core;
  using Telmetra.StarDynasties.Engine.Simulation.Gatherings;
  using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
  using Telmetra.StarDynasties.Engine.Simulation.Kinship;
  using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
  using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
  using Telmetra.StarDynasties.Engine.Simulation.Morality;
  using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
  using Telmetra.StarDynasties.Engine.Simulation.Politics;
  using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
  using Telmetra.StarDynasties.Engine.Simulation.Traits;
  using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
  using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
  using Telmetra.StarDynasties.Engine.Text;
  using Telmetra.StarDynasties.Engine.Text.Parsing;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Holds domain handles resolved from the game once per instance, plus decision weight lists that
  /// every call of the event methods reuses.
  /// </summary>
  internal class MarriageEvent {
    /// <summary>
    /// Read once from the Parameters table by the static constructor, like the two responsibility
    /// shares below.
    /// </summary>
    internal static readonly int AristocratMaxAge;
    public static readonly int MinGeneticDistance;
    /// <summary>
    /// OtherSpouseResponsibility and MatchMakerResponsibility are the blame shares Marriage gives
    /// to the other spouse and to the instigating authority in each spouse's marriage emotion.
    /// </summary>
    private static readonly float OtherSpouseResponsibility;
    private static readonly float MatchMakerResponsibility;
    private Game Game;
    private PoliticsDom PoliticsDom;
    private VisibilityDom Visibility;
    private EmotionDom Emotion;
    private PersonalDom Personal;
    private MoralityDom MoralityDom;
    private MarriageDom MarriageDom;
    private ChildrenDom Children;
    private RelationshipsDom RelationshipsDom;
    private CoreDom CoreDom;
    private KinshipDom KinshipDom;
    private GatheringsDom GatheringsDom;
    /// <summary>
    /// Each of these four lists holds a calculation tree followed by a constant 0.01 node. The
    /// trees read characters and flags from the decision context by key (TargetMember, TargetMatch,
    /// TargetMatchHead, Inward, PetitionMember, AskingCharacter, VictimSpouse), so those keys must
    /// stay in step with the RefList each method gives its Decision. In the arranged-marriage tree,
    /// approval of the match's head maps -1..1 onto -1.5..0.5 when both partners are heads but onto
    /// -0.5..0.5 otherwise, so at approval -1 that factor is -1.5 rather than -0.5.
    /// </summary>
    private List<ICalculationNode> ArrangeMarriageDecisionWeightList;
    private List<ICalculationNode> ProposeDivorceDecisionWeightsList;
    private List<ICalculationNode> DivorceRequestDecisionWeightsList;
    private List<ICalculationNode> PetitionMarriageInternalDecisionWeightList;

    /// <summary>
    /// Runs once before the class is first used, so these static fields keep the parameter values
    /// read at that moment.
    /// </summary>
    static MarriageEvent () {
      OtherSpouseResponsibility = Parameters.GetFloat("Marriage.OtherSpouseResponsibility");
      MatchMakerResponsibility = Parameters.GetFloat("Marriage.MatchMakerResponsibility");
      AristocratMaxAge = Parameters.GetInt("Marriage.AristocratMaxAge");
      MinGeneticDistance = Parameters.GetInt("Marriage.MinGeneticDistance");
    }

    /// <summary>
    /// Resolves every domain up front; the lambdas inside the trees capture this instance and read
    /// those domains when a decision is evaluated, not when the tree is built.
    /// </summary>
    public MarriageEvent (Game game) {
      this.Game = game;
      this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
      this.Visibility = this.Game.Domains.Get<VisibilityDom>();
      this.Emotion = this.Game.Domains.Get<EmotionDom>();
      this.Personal = this.Game.Domains.Get<PersonalDom>();
      this.MoralityDom = this.Game.Domains.Get<MoralityDom>();
      this.MarriageDom = this.Game.Domains.Get<MarriageDom>();
      this.Children = this.Game.Domains.Get<ChildrenDom>();
      this.RelationshipsDom = this.Game.Domains.Get<RelationshipsDom>();
      this.CoreDom = this.Game.Domains.Get<CoreDom>();
      this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
      this.GatheringsDom = this.Game.Domains.Get<GatheringsDom>();
      // Arranged-marriage tree, used when the two houses differ. A per-character random jitter
      // maps 0..1 onto -0.1..0.1, then each reason key labels the node that follows it. Relative
      // strength against the match's head maps 0..1 onto 1..-1, scaled by Proud. The fertility
      // factor is (match years + 0.1) / (member years + 0.1), capped at 1 and halved when both are
      // heads; the 0.1 keeps the divisor above zero, so 5 and 20 years give 5.1/20.1 ≈ 0.25, or
      // about 0.13 for two heads. Several factors share the RemainMemberReason key.
      this.ArrangeMarriageDecisionWeightList = new List<ICalculationNode>() {
        new DecisionFactorSum(game, new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0f, 1f, -0.1f, 0.1f), "!Marriage.ArrangeMarriage.StrongerHouseReason",
            new Multiply(new LinearMapClamp(new RelativeDomainStrength(game, "Actor", "TargetMatchHead", true, false), 0f, 1f, 1f, -1f),
                new TraitToMultiplier<Proud>(game, "Actor", 1.35f)
            ),
            "!Marriage.ArrangeMarriage.AlreadyKinReason", new LinearMapClamp(new AdjKinshipFactor(game, "Actor", "TargetMatchHead", false), 0f, 0.85f, 0f, -0.5f),
            "!Marriage.ArrangeMarriage.NotHeadKinReason",
              new IfThenElse(c => this.KinshipDom.AreKinRelated(c.GetCharacter("Actor"), c.GetCharacter("TargetMember")),
                  new LinearMapClamp(new KinshipFactor(game, "TargetMatch", "TargetMatchHead", false), 0f, 1f, -0.5f, 0.25f),
                  new ConstantValue(0f)
              ),
            "!Marriage.ArrangeMarriage.HeadApprovalReason",
              new IfThenElse(c => c.GetCharacter("TargetMember").IsHead() && c.GetCharacter("TargetMatch").IsHead(),
                new LinearMapClamp("Marriage between two heads", new AdjApprovalTo(game, "Actor", "TargetMatchHead"), -1f, 1f, -1.5f, 0.5f),
                new LinearMapClamp("Marriage between two characters that are not both heads", new AdjApprovalTo(game, "Actor", "TargetMatchHead"), -1f, 1f, -0.5f, 0.5f)
              ),
            "!Marriage.ArrangeMarriage.NoChildrenReason",
            new Multiply(new ThreePointMapClamp(new GetValueCalc("Remaining Fertility of Proposed Partner compared to House Member",
              c => Math.Min(1f, ((this.Children.CalcPersonalFertilityYears(c["TargetMatch"] as Character) + 0.1f) 
                / (this.Children.CalcPersonalFertilityYears(c["TargetMember"] as Character) + 0.1f)))
                * (c.GetCharacter("TargetMember").IsHead() && c.GetCharacter("TargetMatch").IsHead() ? 0.5f : 1f)), // factor down because both heads is not always the pragmatic choice 
              0f, 0.5f, 1f, -0.5f, 0f, 0.25f), 
                new TraitToMultiplier<Tribal>(game, "Actor", 1.35f)
                ),
            "!Marriage.ArrangeMarriage.SexualIncompatibilityReason", new LinearMapClamp(new Heuristics.AreSexuallyCompatible(game, "TargetMember", "TargetMatch"), 0f, 1f, -0.5f, 0f),
            "!Marriage.ArrangeMarriage.OfferApprovalReason", new LinearMapClamp(new AdjApprovalTo(game, "Actor", "TargetMatch"), -1f, 1f, -0.25f, 0.25f),
            "!DecisionFactor.UnshownReason", new IfThenElse(c => (bool)c["Inward"],
              new Multiply(new TraitToMultiplier<Greedy>(game, "Actor", 1.35f),
              new LinearMapClamp("Married couple will stay in my house, acquired member has claim that can be exploited", new HasAnyClaim(game, "TargetMatch"), 0f, 1f, 0f, 0.25f))
            ),
            "!Marriage.ArrangeMarriage.RemainMemberReason", new IfThenElse(c => !(bool)c["Inward"],
              new Multiply(new TraitToMultiplier<Greedy>(game, "Actor", 1.35f),
              new LinearMapClamp("Married couple will move away, lost member has claim that can be used against me", new HasCompetingClaim(game, "Actor", "TargetMember"), 0f, 1f, 0f, -0.25f))
            ),
            "!Marriage.ArrangeMarriage.TooLargeReason", new IfThenElse(c => (bool)c["Inward"] && !(c.GetCharacter("TargetMember").IsHead() && c.GetCharacter("TargetMatch").IsHead()),
              new LinearMapClamp("Married Couple will stay in my house", new HousePopulationComfort(this.Game), 1f, -1f, 0.5f, -0.25f)
            ),
            "!Marriage.ArrangeMarriage.RemainMemberReason", new IfThenElse(c => !(bool)c["Inward"] 
              && !(c.GetCharacter("TargetMember").IsHead() && c.GetCharacter("TargetMatch").IsHead()) && this.CoreDom.Traversal.IsGreaterInRank(((Character)c["TargetMember"]).House, ((Character)c["TargetMatch"]).House) > 0,
                new Multiply(new TraitToMultiplier<Proud>(game, "Actor", 1.2f), 
                   new LinearMapClamp("Married Couple will move away, but I am stronger", new HousePopulationComfort(this.Game), 1f, -1f, -0.625f, 0f)
                )
            ),
            "!Marriage.ArrangeMarriage.RemainMemberReason", new IfThenElse(c => !(bool)c["Inward"] 
              && !(c.GetCharacter("TargetMember").IsHead() && c.GetCharacter("TargetMatch").IsHead()) && this.CoreDom.Traversal.IsGreaterInRank(((Character)c["TargetMember"]).House, ((Character)c["TargetMatch"]).House) == 0,
                new Multiply(new TraitToMultiplier<Proud>(game, "Actor", 1.2f), 
                   new LinearMapClamp("Married Couple will move away, houses are equal in strength", new HousePopulationComfort(this.Game), 1f, -1f, -0.375f, 0f)
                )
            ),
            "!Marriage.ArrangeMarriage.RemainMemberReason", new IfThenElse(c => !(bool)c["Inward"] 
              && !(c.GetCharacter("TargetMember").IsHead() && c.GetCharacter("TargetMatch").IsHead()) && this.CoreDom.Traversal.IsGreaterInRank(((Character)c["TargetMember"]).House, ((Character)c["TargetMatch"]).House) < 0,
                new Multiply(new TraitToMultiplier<Proud>(game, "Actor", 1.2f), 
                   new LinearMapClamp("Married Couple will move away, but I am weaker", new HousePopulationComfort(this.Game), 1f, -1f, -0.25f, 0f)
                )
            )
        ), new ConstantValue(0.01f)
        };
      // Internal petition tree, used when both characters share a house. Kinship between the actor
      // and each partner (0..0.85 onto 0..-1) is multiplied by that partner's remaining fertility
      // (10..30 years onto 1..2), so kin penalties can double for partners with many fertile
      // years. Each partner's best skill adds -0.25..0.75, pairwise fertility years map 0..30 onto
      // 0..-1, and both approvals map onto -1..1. For example, no kinship, skills 0.5 each (+0.5),
      // 15 pairwise years (-0.5) and approvals 0.2 each (+0.4) sum to 0.4. Heaviside then turns
      // that sum into a step on its sign.
      this.PetitionMarriageInternalDecisionWeightList = new List<ICalculationNode>() {
        new Heaviside(
            new Sum(
                new Multiply(new LinearMapClamp(new KinshipFactor(game, "Actor", "TargetMatch", false), 0f, 0.85f, 0f, -1f), 
                    new LinearMapClamp(new GetValueCalc("Remaining fertility of TargetMatch", c => this.Children.CalcPersonalFertilityYears(c.GetCharacter("TargetMatch"))), 10f, 30f, 1.0f, 2.0f)
                ),
                new Multiply(new LinearMapClamp(new KinshipFactor(game, "Actor", "PetitionMember", false), 0f, 0.85f, 0f, -1f), 
                    new LinearMapClamp(new GetValueCalc("Remaining fertility of PetitionMember", c => this.Children.CalcPersonalFertilityYears(c.GetCharacter("PetitionMember"))), 10f, 30f, 1.0f, 2.0f)
                ),
                new LinearMapClamp(new BestSkillLevelHeuristic(this.Game, "TargetMatch"), 0f, 1f, -0.25f, 0.75f),
                new LinearMapClamp(new BestSkillLevelHeuristic(this.Game, "PetitionMember"), 0f, 1f, -0.25f, 0.75f),
                new LinearMapClamp(new GetValueCalc("Remaining Fertility in Potential Marriage", c => this.Children.CalcPairwiseFertilityYears(c["PetitionMember"] as Character, c["TargetMatch"] as Character)), 0f, 30f, 0f, -1f),
                new LinearMapClamp(new AdjApprovalTo(game, "Actor", "TargetMatch"), -1f, 1f, -1f, 1f),
                new LinearMapClamp(new AdjApprovalTo(game, "Actor", "PetitionMember"), -1f, 1f, -1f, 1f)
        )),
        new ConstantValue(0.01f)
      };
      // Scores a divorce proposal for the spouse being asked. Approval of the asker maps onto
      // -0.5..0.5, while approval of the victim spouse is reversed onto 1..-1, so liking the
      // partner argues against divorce. DivorceSuggestionRefused casts element 0 of this list to
      // DecisionFactorSum, so it must stay first.
      this.ProposeDivorceDecisionWeightsList = new List<ICalculationNode>() {
        new DecisionFactorSum(game,
          new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0f, 1f, -0.1f, 0.1f),
          "!Marriage.ProposeDivorce.AskingApprovalReason", new LinearMapClamp(new AdjApprovalTo(game, "Actor", "AskingCharacter"), -1f, 1f, -0.5f, 0.5f),
          "!Marriage.ProposeDivorce.TribalReason", new LinearMapClamp(new HasTrait<Tribal>(game, "Actor"), -1, 1, 0.2f, -0.2f),
          "!Marriage.ProposeDivorce.VictimApprovalReason", new LinearMapClamp(new AdjApprovalTo(game, "Actor", "VictimSpouse"), -1f, 1f, 1f, -1f),
          "!Marriage.ProposeDivorce.MoralReason", new LinearMapClamp(new Simulation.Morality.AI.AdjMoralStrengthFromChoice("Actor"), -1f, 1f, -1f, 1f)
        ),
        new ConstantValue(0.01f)
      };
      // Same factors as the proposal tree except the moral reason, which passes moral strength
      // through FactorPoliticalComfortHeuristic instead of mapping it directly.
      this.DivorceRequestDecisionWeightsList = new List<ICalculationNode>() {
        new DecisionFactorSum(game,
          new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0f, 1f, -0.1f, 0.1f),
          "!Marriage.ProposeDivorce.AskingApprovalReason", new LinearMapClamp(new AdjApprovalTo(game, "Actor", "AskingCharacter"), -1f, 1f, -0.5f, 0.5f),
          "!Marriage.ProposeDivorce.TribalReason", new LinearMapClamp(new HasTrait<Tribal>(game, "Actor"), -1, 1, 0.2f, -0.2f),
          "!Marriage.ProposeDivorce.VictimApprovalReason", new LinearMapClamp(new AdjApprovalTo(game, "Actor", "VictimSpouse"), -1f, 1f, 1f, -1f),
          "!Marriage.ProposeDivorce.MoralReason", new FactorPoliticalComfortHeuristic(this.Game, new AdjMoralStrengthFromChoice("Actor"), "Actor", null, -0.2f, 0.2f, 0.6f, 3.0f, 1f, 0.25f)
        ),
        new ConstantValue(0.01f)
      };
    }

    /// <summary>
    /// Throws InvalidOperationException before any update is opened unless both characters share a
    /// house. offerHead makes the choice, and the tree is picked by comparing the two houses. The
    /// accept and refuse choices call back into PetitionMarriageAccepted or PetitionMarriageRefused
    /// with the same pair.
    /// </summary>
    public void PetitionMarriage (Character offerSpouse, Character considerSpouse) {
      if (offerSpouse.House != considerSpouse.House) {
        throw new InvalidOperationException(offerSpouse + " and " + considerSpouse + " must be members of the same house");
      }
      House offerHouse = offerSpouse.House;
      Character offerHead = offerHouse.GetCurrentHead();
      House considerHouse = considerSpouse.House;
      Character considerHead = considerHouse.GetCurrentHead();
      // Makes the offering head aware of the other spouse and of that house's head, and the
      // offering spouse aware of that head, before they are named in the decision.
      this.Visibility.EnsureAwarenessOf(offerHead, considerSpouse);
      this.Visibility.EnsureAwarenessOf(offerHead, considerHead);
      this.Visibility.EnsureAwarenessOf(offerSpouse, considerHead);
      // The context stays open while characters, parameters and description are set, and
      // CloseAsDecision receives it at the end together with the built decision.
      var decisionContext = Game.Events.OpenUpdate("PetitionMarriageUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      decisionContext.SetLocation(offerSpouse.Location);
      decisionContext.AddRelatedCharacter(offerHead, "OfferHead");
      decisionContext.AddRelatedCharacter(offerSpouse, "OfferSpouse");
      decisionContext.AddRelatedCharacter(considerSpouse, "ConsiderSpouse");
      // Switches to the External update key and adds the considering house and head as parameters;
      // when considerSpouse satisfies IsLegal, the default description is cleared and replaced by
      // the TargetIsHead key.
      if (offerHouse != considerHouse) {
        decisionContext.UpdateName = "PetitionMarriageUpdate.External";
        decisionContext.SetParameter("ConsiderHouse", considerHouse);
        decisionContext.SetParameter("ConsiderHead", considerHead);
        if (considerSpouse.IsLegal()) {
          decisionContext.ClearDescription();
          decisionContext.AddDescription("TargetIsHead");
        }
      }

      // TargetMember and PetitionMember both name offerSpouse because the two trees read that
      // character under different keys. Inward is true when considerSpouse is not a head. In the
      // arranged tree, true enables the match's claim bonus and the house-size factor. False
      // enables the competing-claim penalty and one of three move-away penalties, chosen by the
      // sign of IsGreaterInRank between the member's and the match's houses; at comfort 1 these
      // reach -0.625, -0.375 or -0.25 for greater, equal or lesser rank, before the Proud
      // multiplier.
      Decision decision = new Decision(offerHead, offerHouse != considerHouse ? this.ArrangeMarriageDecisionWeightList : this.PetitionMarriageInternalDecisionWeightList, new RefList {
                { "TargetMember", offerSpouse },
                { "PetitionMember", offerSpouse },
                { "TargetMatch", considerSpouse },
                { "TargetMatchHead", considerHead },
                { "Inward", !considerSpouse.IsHead() }
            });

      // Accepting marries the pair; this choice carries the outcomes of the moral acts
      // IncestMarriageCrimes reports for offerHead as matchmaker of this pair.
      decision.AddChoice(new DecisionChoice(this.Game, "Marriage.AskForMarriage.AcceptChoice", new Action(() => {
        this.PetitionMarriageAccepted(offerSpouse, considerSpouse);
      
      }), new DecisionChoice.Config {
        ParameterDictionary = decisionContext.GetParameterDictionary(),
        SuggestedInfoList = new List<SuggestedInfo> {
          new SuggestedInfo(considerSpouse, typeof(FamilyPanel)),
          new SuggestedInfo(offerSpouse, typeof(FamilyPanel))
        },
        TitleKey = offerHouse != considerHouse ? "Marriage.AskForMarriage.AcceptChoice.Title" : "General.AcceptRequest",
        MoralActOutcomeList = this.MoralityDom.GetOutcomes(this.MarriageDom.IncestMarriageCrimes.GetMatchMakerMoralActs(offerHead, offerSpouse, considerSpouse))
      }));
      

      // Refusing records only a hidden refusal update with an emotion; no marriage state changes.
      decision.AddChoice(new DecisionChoice(this.Game, "Marriage.AskForMarriage.RefuseChoice", new Action(() => {
        this.PetitionMarriageRefused(offerSpouse, considerSpouse);
      }), new DecisionChoice.Config {
        ParameterDictionary = decisionContext.GetParameterDictionary(),
        SuggestedInfoList = new List<SuggestedInfo> {
          new SuggestedInfo(considerSpouse, typeof(FamilyPanel)),
          new SuggestedInfo(offerSpouse, typeof(FamilyPanel))
        },
        TitleKey = "General.RefuseRequest"
      }));

      // PetitionMarriage changes no marriage state itself; the marriage happens only when the
      // accept choice's action runs.
      this.Game.Events.CloseAsDecision(decisionContext, decision);
    }

    /// <summary>
    /// Re-reads houses and heads when the choice runs rather than reusing those from
    /// PetitionMarriage, so they reflect the state at acceptance. The hidden update gives
    /// offerSpouse an emotion with offerHead fully responsible.
    /// </summary>
    private void PetitionMarriageAccepted (Character offerSpouse, Character considerSpouse) {
      var offerHouse = offerSpouse.House;
      Character offerHead = offerHouse.GetCurrentHead();
      var considerHouse = considerSpouse.House;
      Character considerHead = considerHouse.GetCurrentHead();
      // The Propose key is used when the spouses' houses differ at this point, and the considering
      // house and head parameters are added only in that case.
      EventUpdate update = this.Game.Events.OpenUpdate(offerHouse == considerHouse ? "PetitionMarriageAcceptedUpdate" : "PetitionMarriageAcceptedUpdate.Propose", Evaluator.ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      update.SetLocation(offerHouse.HomeSystem);
      update.AddRelatedCharacter(offerSpouse, MinimumImportance.PlayerOnly);
      update.AddRelatedCharacter(offerHead, MinimumImportance.PlayerOnly);
      update.SetParameter("OfferSpouse", offerSpouse);
      update.SetParameter("OfferHead", offerHead);
      update.SetParameter("ConsiderSpouse", considerSpouse);
      if (offerHouse != considerHouse) {
        update.SetParameter("ConsiderHouse", considerHouse);
      }
      if (offerHouse != considerHouse) {
        update.SetParameter("ConsiderHead", considerHead);
      }
      update.IsHidden = true;
      this.Emotion.AddEventEmotion(update, "PetitionMarriageAcceptedEmotion", offerSpouse, new List<ResponsibleParty> { new ResponsibleParty(offerHead, 1) }, 1f);
      this.Game.Events.CloseUpdate(update);
      // Called after this update is closed, so MarriageUpdate opens as its own update. Passing
      // true twice makes the offering side both the instigating authority and the dominant spouse.
      this.Marriage(offerSpouse, considerSpouse, true, true);
    }

    /// <summary>
    /// Records the refusal as a hidden update in which offerSpouse feels an emotion blamed wholly
    /// on their own head, named as RefusingHead.
    /// </summary>
    private void PetitionMarriageRefused (Character offerSpouse, Character considerSpouse) {
      Character offerHead = offerSpouse.GetCurrentHead();
      EventUpdate update = this.Game.Events.OpenUpdate("PetitionMarriageRefusedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      update.SetLocation(offerSpouse.Location);
      update.AddRelatedCharacter(offerSpouse, MinimumImportance.PlayerOnly);
      update.AddRelatedCharacter(offerHead, MinimumImportance.PlayerOnly);
      update.AddRelatedCharacter(considerSpouse, MinimumImportance.PlayerOnly);
      update.SetParameter("RefusingHead", offerHead);
      update.SetParameter("OfferSpouse", offerSpouse);
      update.SetParameter("ConsiderSpouse", considerSpouse);
      update.IsHidden = true;
      this.Emotion.AddEventEmotion(update, "PetitionMarriageRefusedEmotion", offerSpouse, new List<ResponsibleParty> { new ResponsibleParty(offerHead, 1) }, 1f);
      this.Game.Events.CloseUpdate(update);
    }

    /// <summary>
    /// Announces a marriage
    /// </summary>
    public void Marriage (Character firstSpouse, Character secondSpouse, bool isFirstAuthorityInstigating, bool isFirstSpouseDominant) {
      // Validates both spouses before any state is touched, first spouse then second: a null
      // spouse throws ArgumentNullException, and a spouse rejected by MarriageDom.CanBeMarried
      // throws InvalidOperationException.
      if (firstSpouse == null) {
        throw new ArgumentNullException("firstSpouse");
      }
      if (!this.MarriageDom.CanBeMarried(firstSpouse)) {
        throw new InvalidOperationException(firstSpouse + " cannot be married");
      }
      if (secondSpouse == null) {
        throw new ArgumentNullException("secondSpouse");
      }
      if (!this.MarriageDom.CanBeMarried(secondSpouse)) {
        throw new InvalidOperationException(secondSpouse + " cannot be married");
      }
      // The two flags are independent. isFirstAuthorityInstigating picks whose marriage authority
      // instigates, and isFirstSpouseDominant picks whose house the couple keep.
      Character instigatingAuthority = MarriageDom.IdentifyMarriageAuthority(isFirstAuthorityInstigating ? firstSpouse : secondSpouse);
      Character otherAuthority = MarriageDom.IdentifyMarriageAuthority(isFirstAuthorityInstigating ? secondSpouse : firstSpouse);
      Character dominantSpouse = isFirstSpouseDominant ? firstSpouse : secondSpouse;
      Character minorSpouse = isFirstSpouseDominant ? secondSpouse : firstSpouse;
      // Captured before the minor spouse may change house below, so the update location and both
      // heads come from the spouses' original houses.
      House firstHouse = dominantSpouse.House;
      House secondHouse = minorSpouse.House;
      Character firstHead = firstHouse.GetCurrentHead();
      Character secondHead = secondHouse.GetCurrentHead();

      EventUpdate update = this.Game.Events.OpenUpdate("MarriageUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      update.SetLocation(firstHouse.HomeSystem);
      update.AddRelatedCharacter(dominantSpouse, MinimumImportance.High, "DominantPartner");
      update.AddRelatedCharacter(minorSpouse, MinimumImportance.High, "MinorPartner");
      update.AddRelatedCharacter(instigatingAuthority, MinimumImportance.High);
      update.AddRelatedCharacter(otherAuthority, MinimumImportance.High);
      update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
      update.AddShownAdditionalToCharacter(firstHead);
      update.AddShownAdditionalToCharacter(secondHead);
      // When IsLegal holds for both spouses, the default description is swapped for the BothHeads
      // key.
      if (dominantSpouse.IsLegal() && minorSpouse.IsLegal()) {
        update.ClearDescription();
        update.AddDescription("BothHeads");
      }

      // Moral acts are requested before ChangeHouse and Marry run, while the spouses are still
      // unmarried and in their original houses.
      this.MoralityDom.TriggerMoralActs(update, this.MarriageDom.IncestMarriageCrimes.GetMoralActs(firstSpouse, secondSpouse));

      // add in-laws
      if (firstHouse != secondHouse && !minorSpouse.IsLegal()) {
        // Runs only when the houses differ and the minor spouse fails IsLegal: the minor spouse
        // takes the dominant spouse's last name and moves into firstHouse. Otherwise both spouses
        // keep their houses.
        minorSpouse.SetLastName(dominantSpouse.LastName);
        this.PoliticsDom.House.ChangeHouse(minorSpouse, firstHouse);
      }
      // Personal.Marry receives the spouses in argument order, not dominant first.
      this.Personal.Marry(firstSpouse, secondSpouse);

      List<ResponsibleParty> responsibleList;
      // Each spouse's marriage emotion blames the partner with OtherSpouseResponsibility and the
      // instigating authority with MatchMakerResponsibility; when the partner is that authority,
      // the two shares merge into one entry. With shares of, say, 0.4 and 0.6, a partner who
      // arranged the marriage gets a single 1.0 entry, otherwise two entries of 0.4 and 0.6.
      if (secondSpouse == instigatingAuthority) {
        responsibleList = new List<ResponsibleParty> { new ResponsibleParty(secondSpouse, OtherSpouseResponsibility + MatchMakerResponsibility) };
      } else {
        responsibleList = new List<ResponsibleParty> { new ResponsibleParty(secondSpouse, OtherSpouseResponsibility), new ResponsibleParty(instigatingAuthority, MatchMakerResponsibility) };
      }
      // A spouse feels JustMarriedEmotion if the two differ in Sex or that spouse has the Bisexual
      // or Gay trait, and JustMarriedUnhappilyEmotion otherwise; each spouse is checked against
      // their own traits.
      if (firstSpouse.Sex != secondSpouse.Sex || firstSpouse.Get<EntityTraits>().Is<Bisexual>() || firstSpouse.Get<EntityTraits>().Is<Gay>()) {
        this.Emotion.AddEventEmotion(update, "JustMarriedEmotion", firstSpouse, responsibleList, 1f);
      } else {
        this.Emotion.AddEventEmotion(update, "JustMarriedUnhappilyEmotion", firstSpouse, responsibleList, 1f);
      }
      // Mirror of the block above for secondSpouse, blaming firstSpouse and the instigating
      // authority.
      if (firstSpouse == instigatingAuthority) {
        responsibleList = new List<ResponsibleParty> { new ResponsibleParty(firstSpouse, OtherSpouseResponsibility + MatchMakerResponsibility) };
      } else {
        responsibleList = new List<ResponsibleParty> { new ResponsibleParty(firstSpouse, OtherSpouseResponsibility), new ResponsibleParty(instigatingAuthority, MatchMakerResponsibility) };
      }
      if (firstSpouse.Sex != secondSpouse.Sex || secondSpouse.Get<EntityTraits>().Is<Bisexual>() || secondSpouse.Get<EntityTraits>().Is<Gay>()) {
        this.Emotion.AddEventEmotion(update, "JustMarriedEmotion", secondSpouse, responsibleList, 1f);
      } else {
        this.Emotion.AddEventEmotion(update, "JustMarriedUnhappilyEmotion", secondSpouse, responsibleList, 1f);
      }
      // The gathering is queued on the event system rather than run inline; the lambda captures
      // the four characters resolved above.
      this.Game.Events.QueueEvent(() => {
        this.TriggerMarriageGathering(dominantSpouse, minorSpouse, instigatingAuthority, otherAuthority);
      });
      this.Game.Events.CloseUpdate(update);
    }

    /// <summary>
    /// Asks agreedSpouse, on behalf of their current head, whether to divorce their spouse.
    /// agreedSpouse decides, the head is AskingCharacter and the partner is VictimSpouse in the
    /// proposal tree. Accepting calls Divorce, and refusing calls DivorceSuggestionRefused.
    /// </summary>
    internal void ProposeDivorce (Character agreedSpouse) {
      Character head = agreedSpouse.GetCurrentHead();
      Character secondSpouse = this.Personal.GetSpouse(agreedSpouse);
      EventUpdate decisionContext = this.Game.Events.OpenUpdate("DivorceSuggestionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      decisionContext.SetLocation(agreedSpouse.Location);
      decisionContext.AddRelatedCharacter(head);
      decisionContext.AddRelatedCharacter(agreedSpouse);
      decisionContext.SetParameter("AgreedSpouse", agreedSpouse);
      decisionContext.SetParameter("Head", head);

      Decision decision = new Decision(agreedSpouse, this.ProposeDivorceDecisionWeightsList, new RefList {
                { "AskingCharacter", head },
                { "VictimSpouse", secondSpouse }
            });

      // The accept choice carries the moral act outcomes GetDivorceMoralActs gives for this head
      // and pair.
      decision.AddChoice(new DecisionChoice(this.Game, "Marriage.DivorceMember.AcceptChoice", new Action(() => {
        this.Divorce(agreedSpouse);
      }
      ),
        new DecisionChoice.Config {
          MoralActOutcomes = this.MoralityDom.GetOutcomes(this.GetDivorceMoralActs(head, agreedSpouse, secondSpouse)),
          SuggestedInfoList = new List<SuggestedInfo> {
            new SuggestedInfo(agreedSpouse, new Type[0]),
            new SuggestedInfo(secondSpouse, typeof(JusticePanel))
          },
          TitleKey = "General.AcceptRequest"
        }
        ));
      decision.AddChoice(new DecisionChoice(this.Game, "Marriage.DivorceMember.RefuseChoice", new Action(() => {
        this.DivorceSuggestionRefused(agreedSpouse);
      }), new DecisionChoice.Config {
        ParameterDictionary = decisionContext.GetParameterDictionary(),
        SuggestedInfoList = new List<SuggestedInfo> {
          new SuggestedInfo(agreedSpouse, new Type[0]),
          new SuggestedInfo(secondSpouse, typeof(JusticePanel))
        },
        TitleKey = "General.RefuseRequest"
      }));

      this.Game.Events.CloseAsDecision(decisionContext, decision);
    }

    /// <summary>
    /// The head, not the spouse, receives the refusal emotion, and it is blamed wholly on
    /// agreedSpouse.
    /// </summary>
    private void DivorceSuggestionRefused (Character agreedSpouse) {
      Character head = agreedSpouse.GetCurrentHead();
      EventUpdate contextRefused = this.Game.Events.OpenUpdate("DivorceSuggestionRefusedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      contextRefused.IsHidden = true;
      contextRefused.SetLocation(agreedSpouse.Location);
      this.Emotion.AddEventEmotion(contextRefused, "DivorceSuggestionRefusedEmotion", head, new List<ResponsibleParty> { new ResponsibleParty( agreedSpouse, 1) }, 1f);
      contextRefused.AddRelatedCharacter(head);
      contextRefused.AddRelatedCharacter(agreedSpouse);
      contextRefused.SetParameter("CurrentHead", head);
      contextRefused.SetParameter("AgreedSpouse", agreedSpouse);
      contextRefused.SetParameter("VictimSpouse", this.Personal.GetSpouse(agreedSpouse));
      // Only for a player head is the description extended with the key GetKeyOfLastLowestFactor
      // returns from the proposal tree. The cast relies on element 0 of
      // ProposeDivorceDecisionWeightsList being the DecisionFactorSum built in the constructor;
      // reordering that list would make it throw InvalidCastException.
      if (head.IsPlayerCharacter()) {
        contextRefused.AddDescription(((DecisionFactorSum)this.ProposeDivorceDecisionWeightsList[0]).GetKeyOfLastLowestFactor());
      }

      this.Game.Events.CloseUpdate(contextRefused);
    }

    /// <summary>
    /// Here agreedSpouse is the one asking. The decision goes to the marriage authority MarriageDom
    /// identifies for agreedSpouse, which may be the other spouse or a third character.
    /// </summary>
    public void RequestDivorce (Character agreedSpouse) {
      Character head = MarriageDom.IdentifyMarriageAuthority(agreedSpouse);
      Character secondSpouse = this.Personal.GetSpouse(agreedSpouse);
      var decisionContext = this.Game.Events.OpenUpdate("DivorceRequestUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      decisionContext.SetLocation(agreedSpouse.Location);
      decisionContext.AddRelatedCharacter(agreedSpouse);
      decisionContext.AddRelatedCharacter(secondSpouse);
      decisionContext.SetParameter("AgreedSpouse", agreedSpouse);
      decisionContext.SetParameter("SecondSpouse", secondSpouse);
      decisionContext.IsHidden = true;
      if (head == secondSpouse) {
        // When the authority is the other spouse, that spouse gets SpouseWantsDivorceEmotion with
        // strength approval × 0.5 + 0.5, which maps approval -1..1 onto 0..1; for example,
        // approval 0.6 toward the asker gives 0.8.
        this.Emotion.AddEventEmotion(decisionContext, "SpouseWantsDivorceEmotion", head, new List<ResponsibleParty> { new ResponsibleParty(agreedSpouse, 1) }, (this.RelationshipsDom.GetApprovalTowards(secondSpouse, agreedSpouse) * 0.5f + 0.5f));
      }
      IEnumerable<MoralActOutcome> moralAct;
      // The accept choice carries MutualDivorceShaltNot outcomes when the authority is the other
      // spouse, and otherwise GrantedDivorceCrime outcomes for the authority against secondSpouse.
      if (head == secondSpouse) {
        moralAct = this.MarriageDom.MutualDivorceShaltNot.GetOutcomes(head, agreedSpouse);
      } else {
        moralAct = this.MarriageDom.GrantedDivorceCrime.GetOutcomes(head, secondSpouse);
      }
      Decision decision = new Decision(head, this.DivorceRequestDecisionWeightsList, new RefList {
                { "AskingCharacter", agreedSpouse },
                { "VictimSpouse", secondSpouse }
            });

      decision.AddChoice(new DecisionChoice(this.Game, "Marriage.AskForDivorce.AcceptChoice", new Action(() => {
        this.Divorce(agreedSpouse);
      }
      ), new DecisionChoice.Config {
        ParameterDictionary = decisionContext.GetParameterDictionary(),
        MoralActOutcomes = moralAct,
        SuggestedInfoList = new List<SuggestedInfo> {
          new SuggestedInfo(agreedSpouse, new Type[0]),
          new SuggestedInfo(secondSpouse, typeof(JusticePanel))
        },
      }));
      decision.AddChoice(new DecisionChoice(this.Game, "Marriage.AskForDivorce.RefuseChoice", new Action(() => {
        this.DivorceRefused(agreedSpouse);
      }), new DecisionChoice.Config {
        ParameterDictionary = decisionContext.GetParameterDictionary(),
        SuggestedInfoList = new List<SuggestedInfo> {
          new SuggestedInfo(agreedSpouse, new Type[0]),
          new SuggestedInfo(secondSpouse, typeof(JusticePanel))
        },
        TitleKey = "General.RefuseRequest",
      }));

      this.Game.Events.CloseAsDecision(decisionContext, decision);
    }

    /// <summary>
    /// Names agreedSpouse's current head as CurrentHead; agreedSpouse gets the refusal emotion,
    /// blamed wholly on that head.
    /// </summary>
    private void DivorceRefused (Character agreedSpouse) {
      Character head = agreedSpouse.GetCurrentHead();
      EventUpdate contextRefused = this.Game.Events.OpenUpdate("DivorceRequestRefusedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      contextRefused.SetLocation(agreedSpouse.Location);
      contextRefused.AddRelatedCharacter(head);
      contextRefused.AddRelatedCharacter(agreedSpouse);
      contextRefused.SetParameter("CurrentHead", head);
      contextRefused.SetParameter("AgreedSpouse", agreedSpouse);
      contextRefused.IsHidden = true;
      this.Emotion.AddEventEmotion(contextRefused, "DivorceRequestRefusedEmotion", agreedSpouse, new List<ResponsibleParty>{ new ResponsibleParty(head, 1) }, 1f);
      this.Game.Events.CloseUpdate(contextRefused);
    }

    /// <summary>
    /// Ends the marriage between agreedSpouse and their spouse, taking the authority from
    /// MarriageDom as RequestDivorce does. The update key is chosen by player involvement first,
    /// then by whether the authority is one of the spouses, and otherwise falls back to plain
    /// DivorcedUpdate. In the authority case, the other spouse's Sex decides between the two head
    /// keys, with a non-zero value selecting HeadFemaleSpouse.
    /// </summary>
    public void Divorce (Character agreedSpouse) {
      Character head = MarriageDom.IdentifyMarriageAuthority(agreedSpouse);
      Character secondSpouse = this.Personal.GetSpouse(agreedSpouse);
      string updateType;
      if (agreedSpouse.IsPlayerCharacter()) {
        updateType = "DivorcedUpdate.PCtoSpouse";
      } else if (secondSpouse.IsPlayerCharacter()) {
        updateType = "DivorcedUpdate.SpousetoPC";
      } else if (head == agreedSpouse || head == secondSpouse) {
        if ((head == agreedSpouse ? secondSpouse : agreedSpouse)
            .Sex != 0) {
          updateType = "DivorcedUpdate.HeadFemaleSpouse";
        } else {
          updateType = "DivorcedUpdate.HeadMaleSpouse";
        }
      } else {
        updateType = "DivorcedUpdate";
      }
      EventUpdate update = this.Game.Events.OpenUpdate(updateType, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      update.SetLocation(agreedSpouse.Location);
      update.AddRelatedCharacter(head, MinimumImportance.High, "CurrentHead");
      // Skips adding agreedSpouse again when they are the authority already added as CurrentHead.
      if (head != agreedSpouse) {
        update.AddRelatedCharacter(agreedSpouse, MinimumImportance.Medium);
      }
      update.AddRelatedCharacter(secondSpouse, MinimumImportance.Medium);
      update.SetParameter("AgreedSpouse", agreedSpouse);
      update.SetParameter("SecondSpouse", secondSpouse);
      // HeadSpouse names the spouse who is not the authority; it is set only for the two head
      // keys.
      if (updateType == "DivorcedUpdate.HeadMaleSpouse" || updateType == "DivorcedUpdate.HeadFemaleSpouse") {
        update.SetParameter("HeadSpouse", head == agreedSpouse ? secondSpouse : agreedSpouse);
      }
      // MinimumTwo importance applies only when the authority is a third character outside the
      // marriage.
      if (head != agreedSpouse && head != secondSpouse) {
        update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
      }
      // Moral acts are triggered as a conspiracy and requested before Personal.Divorce runs, while
      // the pair are still married.
      MoralityDom.TriggerMoralActsAsConspiracy(update, GetDivorceMoralActs(head, agreedSpouse, secondSpouse));
      Personal.Divorce(agreedSpouse, secondSpouse);
      // secondSpouse's DivorcedEmotion blames the authority alone when the authority is
      // agreedSpouse, and otherwise splits the blame 0.5/0.5 between the authority and
      // agreedSpouse.
      if (head == agreedSpouse) {
        this.Emotion.AddEventEmotion(update, "DivorcedEmotion", secondSpouse, new List<ResponsibleParty>{ new ResponsibleParty(head, 1) }, 1f);
      } else {
        this.Emotion.AddEventEmotion(update, "DivorcedEmotion", secondSpouse, new List<ResponsibleParty> { new ResponsibleParty(head, 0.5f), new ResponsibleParty(agreedSpouse, 0.5f) }, 1f);
      }
      // Clears the just-married emotion of both characters once the marriage ends.
      this.Emotion.EndEmotion(agreedSpouse, "JustMarriedEmotion");
      this.Emotion.EndEmotion(secondSpouse, "JustMarriedEmotion");
      this.Game.Events.CloseUpdate(update);
    }

    /// <summary>
    /// Covers three cases. If the authority is agreedSpouse, it adds GrantedDivorceCrime between
    /// the authority and secondSpouse. If the authority is secondSpouse, it adds
    /// MutualDivorceShaltNot in both directions between the spouses. If the authority is a third
    /// character, it adds GrantedDivorceCrime for both the authority and agreedSpouse against
    /// secondSpouse.
    /// </summary>
    private List<MoralAct> GetDivorceMoralActs (Character currentHead, Character agreedSpouse, Character secondSpouse) {
      var result = new List<MoralAct>();
      if (currentHead == agreedSpouse) {
        result.AddRange(this.MarriageDom.GrantedDivorceCrime.GetMoralActs(currentHead, secondSpouse));
      } else if (currentHead == secondSpouse) {
        result.AddRange(this.MarriageDom.MutualDivorceShaltNot.GetMoralActs(agreedSpouse, currentHead));
        result.AddRange(this.MarriageDom.MutualDivorceShaltNot.GetMoralActs(currentHead, agreedSpouse));
      } else {
        result.AddRange(this.MarriageDom.GrantedDivorceCrime.GetMoralActs(currentHead, secondSpouse));
        result.AddRange(this.MarriageDom.GrantedDivorceCrime.GetMoralActs(agreedSpouse, secondSpouse));
      }
      return result;
    }

    /// <summary>
    /// Holds a gathering only when at least one authority IsLeader; the host house is the
    /// instigating authority's if it leads, otherwise the other authority's. The spouses' scores,
    /// each 0 to 2, are summed: 3 or 4 gives a major gathering that expects vassals and politically
    /// nearby houses, 1 or 2 gives a minor one, and 0 gives none. For example, a childless leader
    /// of several systems with fertile years scores 2 and an heir with children scores 1, so the
    /// total of 3 gives a major gathering.
    /// </summary>
    private void TriggerMarriageGathering (Character dominantSpouse, Character minorSpouse, Character instigatingAuthority, Character otherAuthority) {
      if (instigatingAuthority.IsLeader() || otherAuthority.IsLeader()) {
        House house = instigatingAuthority.IsLeader() ? instigatingAuthority.House : otherAuthority.House;
        // Scores the dominant spouse and then the minor spouse, each against the other as
        // otherSpouse.
        int instigatingImportant = this.GetImportantForGathering(dominantSpouse, minorSpouse);
        int otherImportant = this.GetImportantForGathering(minorSpouse, dominantSpouse);

        if (instigatingImportant + otherImportant >= 3) {
          // The pooled list is disposed at the end of the using block. RemoveDuplicates is needed
          // because an authority can also be one of the spouses, who would otherwise be listed
          // twice.
          using (PooledList<Character> guests = PooledList<Character>.Get(4)) {
            guests.Add(dominantSpouse);
            guests.Add(minorSpouse);
            guests.Add(instigatingAuthority);
            guests.Add(otherAuthority);
            MemoryHelper.RemoveDuplicates(guests);
            this.GatheringsDom.DoMajor(house, new ParamedKeyedScript(this.Game, "Marriage.MarriageOccasion", dominantSpouse, minorSpouse), GatheringsDom.ExpectedHousePattern.VassalsAndPoliticallyNearby, guests, "Marriage", true);
          }
        } else if (instigatingImportant + otherImportant >= 1) {
          using (PooledList<Character> guests = PooledList<Character>.Get(4)) {
            guests.Add(dominantSpouse);
            guests.Add(minorSpouse);
            guests.Add(instigatingAuthority);
            guests.Add(otherAuthority);
            MemoryHelper.RemoveDuplicates(guests);
            this.GatheringsDom.DoMinor(house, new ParamedKeyedScript(this.Game, "Marriage.MarriageOccasion", dominantSpouse, minorSpouse), guests, "Marriage");
          }
        }
      }
    }

    /// <summary>
    /// Rates how much a marriage matters for a gathering, from 0 to 2. A leader whose faction holds
    /// more than one system scores 1, or 2 with no children yet and positive
    /// CalcMarriageFertilityYears. Failing that, the same rule applies to being heir of the
    /// highest-ranking ruling house, if that house IsLeading and its faction holds more than one
    /// system. Otherwise a genetic relative within CloseKinAtDistanceLE who leads such a faction
    /// and is not close genetic kin of otherSpouse gives 1; anything else gives 0.
    /// </summary>
    private int GetImportantForGathering (Character spouse, Character otherSpouse) {
      if (spouse.IsLeader() && spouse.GetFaction().SystemList.Count > 1) {
        if (spouse.ChildList.Count == 0 && this.Children.CalcMarriageFertilityYears(spouse) > 0) {
          // bonus value for not yet having any children
          return 2;
        }
        return 1;
      }
      // A null house skips this tier and falls through to the kinship check.
      var inheritance = spouse.Get<CharacterInheritance>();
      House highestRankingRulingHouseWhereHeir = inheritance.HighestRankingRulingHouseWhereHeir;
      if (highestRankingRulingHouseWhereHeir != null && highestRankingRulingHouseWhereHeir.IsLeading() && highestRankingRulingHouseWhereHeir.GetFaction().SystemList.Count > 1) {
        if (spouse.ChildList.Count == 0 && this.Children.CalcMarriageFertilityYears(spouse) > 0) {
          // bonus value for not yet having any children
          return 2;
        }
        return 1;
      }
      // The first qualifying relative ends the loop with 1; relatives who are also close kin of
      // otherSpouse do not count.
      foreach (Character relative in this.KinshipDom.GetAllGeneticallyRelatedCharacters(spouse, KinshipDom.CloseKinAtDistanceLE)){
        if (relative.IsLeader() && !this.KinshipDom.AreCloseGeneticKin(relative, otherSpouse) && relative.GetFaction().SystemList.Count > 1) {
          return 1;
        }
      }
      return 0;
    }
  }
}
