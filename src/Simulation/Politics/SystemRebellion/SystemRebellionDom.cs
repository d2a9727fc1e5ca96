/*
 * Runs rebellions by a resident house against a star system's ruler. GetProb adds up the
 * registered risk factors and the system's active change events to get that system's rebellion
 * probability. Do picks or creates a rebel house, splits the ruler's military strength between the
 * two sides, and runs combat. It then applies the success or failure outcome inside one header
 * update. The class also serves ClaimsDom as a claim-pressing factory, so ruling-claim demands and
 * champion actions enter the same Do path. The factor list is created by Add, which Awake calls,
 * and GetProb reads that list with no null check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Factors;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion
{
  /// <summary>
  /// A domain that computes rebellion risk per star system and carries out rebellions, both when
  /// started directly and when started through claim pressing.
  /// </summary>
  internal class SystemRebellionDom : Domain, IClaimPressingActionFactory
  {
    /// <summary>
    /// Stays null until the first Add call; Awake fills it with the built-in factors.
    /// </summary>
    private XList<IRebellionRiskFactor> _RebellionFactorList;
    /// <summary>
    /// Gives callers a read-only view, so factors can only be added through Add and its null and
    /// duplicate checks.
    /// </summary>
    public IList<IRebellionRiskFactor> RebellionFactorList
    {
      get { return _RebellionFactorList.AsReadOnlyReuse(); }
    }

    /* cross-domain components */
    private VisibilityDom Visibility;
    private ClaimsDom ClaimsDom;
    private CombatDom Combat;
    private RelationshipsDom Relationships;
    private MilitaryDom Military;
    private MoralityDom Morality;
    private KinshipDom Kinship;
    private EmotionDom Emotion;
    private WarDom Wars;
    private PoliticsDom PoliticsDom;
    private CoreDom CoreDom;
    private OpinionDom OpinionDom;
    private SocialStatusDom SocialStatusDom;

    /// <summary>
    /// These four factories go into every CombatContext as the moral consequences of helping, or
    /// refusing to help, the rebel or the ruler.
    /// </summary>
    private MoralActFactory RefuseAssistRebelCrime;
    private MoralActFactory AssistRebelFavour;
    private MoralActFactory RefuseAssistRulerCrime;
    private MoralActFactory AssistRulerMoralAct;
    
    public SystemRebellionCrime SystemRebellionCrime { get; private set; }

    /// <summary>
    /// Keys that identify this factory's demand and champion actions to the claim-pressing system.
    /// </summary>
    string IClaimPressingActionFactory.DemandActionName { get { return @"Politics.SystemRebellion.DemandAction"; } }

    string IClaimPressingActionFactory.ChampionActionName
    {
      get { return @"Politics.SystemRebellion.ChampionAction"; }
    }

    /// <summary>
    /// Gives every accept-demand choice built by GetAcceptDemandChoice the same constant weight of
    /// 1.
    /// </summary>
    private readonly ICalculationNode AcceptClaimDemandWeight = new ConstantValue(1);

    /// <summary>
    /// Looks up the sibling domains used in the rest of the class, registers this domain as a
    /// claim-pressing factory and a map mode, builds the rebellion crime and the four moral act
    /// factories, and registers the six built-in risk factors.
    /// </summary>
    public override void Awake()
    {
      Visibility = Game.Domains.Get<VisibilityDom>();
      ClaimsDom = Game.Domains.Get<ClaimsDom>();
      Combat = Game.Domains.Get<CombatDom>();
      Relationships = Game.Domains.Get<RelationshipsDom>();
      Military = Game.Domains.Get<MilitaryDom>();
      Morality = Game.Domains.Get<MoralityDom>();
      Kinship = Game.Domains.Get<KinshipDom>();
      Emotion = Game.Domains.Get<EmotionDom>();
      Wars = Game.Domains.Get<WarDom>();
      PoliticsDom = Game.Domains.Get<PoliticsDom>();
      CoreDom = Game.Domains.Get<CoreDom>();
      OpinionDom = Game.Domains.Get<OpinionDom>();
      SocialStatusDom = Game.Domains.Get<SocialStatusDom>();

      ClaimsDom.AddClaimPressingFactory(this);

      Game.Domains.Get<MapDom>()
        .AddMapMode(new RebellionRiskMapMode(Game));

      SystemRebellionCrime = new SystemRebellionCrime(Game);

      // Refusing to help a rebel is recorded as a crime with the value -2 and no extra moral rule.
      RefuseAssistRebelCrime = new SimpleMoralActFactory(
        Game,
        @"Politics.SystemRebellion.RefuseAssistRebelCrime",
        MoralActType.Crime,
        -2);
      AssistRebelFavour = new SimpleMoralActFactory(
        Game,
        @"Politics.SystemRebellion.AssistRebelFavour",
        MoralActType.Favour,
        new MoralRuleFactory(
          Game,
          @"Politics.SystemRebellion.AssistRebelFavourMoralRule",
          2));
      // Refusing to help the ruler is a crime of -2 and also carries a kinship-based moral rule
      // with -2.
      RefuseAssistRulerCrime = new SimpleMoralActFactory(
        Game,
        @"Politics.SystemRebellion.RefuseAssistRulerCrime",
        MoralActType.Crime,
        -2,
        new KinshipMoralRuleFactory(Game, -2));
      // The favour rule's predicate is false only when the actor is a leader who is also the
      // master of the target, so the rule does not apply to a leader helping their own vassal.
      AssistRulerMoralAct = new SimpleMoralActFactory(
        Game,
        @"Politics.SystemRebellion.AssistRulerFavour",
        MoralActType.Favour,
        new MoralRuleFactory(
          Game,
          @"Politics.SystemRebellion.AssistRulerFavourMoralRule",
          (actor, target, parameters) => !actor.IsLeader() || !CoreDom.Traversal.IsMaster(actor, target),
          2));

      Add(new RulerOpinionFactor(Game));
      Add(new LeaderOpinionFactor(Game));
      Add(new ArchonOpinionFactor(Game));
      Add(new RulerLegitimacyFactor(Game));
      Add(new FactionLegitimacyFactor(Game));
      Add(new PovertyFactor(Game));
    }

    /// <summary>
    /// Creates the list lazily on first use, then skips null factors and any factor the list
    /// already contains, so calling Add twice with the same factor registers it once.
    /// </summary>
    public void Add(IRebellionRiskFactor factor)
    {
      _RebellionFactorList = _RebellionFactorList ?? new XList<IRebellionRiskFactor>();
      if (factor != null && !_RebellionFactorList.Contains(factor))
      {
        _RebellionFactorList.Add(factor);
      }
    }

    /// <summary>
    /// Unpopulated systems always get 0. For populated ones, each factor that reports itself valid
    /// for the system adds its probability, and each active change event adds its own. A factor can
    /// lower the total as well as raise it.
    /// </summary>
    public float GetProb(StarSystem starSystem)
    {
      var probability = 0f;
      if (starSystem.IsPopulated())
      {
        // Lets look at our list of factors and add them up.
        for (var i = 0; i < _RebellionFactorList.Count; i++)
        {
          if (_RebellionFactorList[i].IsValid(starSystem))
          {
            probability += _RebellionFactorList[i].GetProbability(starSystem);
          }
        }

        // Lets look at events active and add those up.
        var rebellionChangeEvents = starSystem.Get<SystemRebellionComponent>()
          .ChangeEventList;

        for (var i = 0; i < rebellionChangeEvents.Count; i++)
        {
          probability += rebellionChangeEvents[i].GetProbability();
        }

        // Catches both tiny positive totals and all negative ones: factors of 0.02 and -0.03 sum
        // to -0.01, which is below 0.0005, so the result becomes 0.
        if (probability < 0.0005f)
        {
          probability = 0f;
        }
      }

      return probability;
    }

    /// <summary>
    /// Entry point when a rebellion starts from the system itself rather than from a claim. The
    /// chosen house's current head becomes both champion and blamed character, and there is no
    /// championed claim and no threatened outcome.
    /// </summary>
    public void Do(StarSystem starSystem, bool isSurprise)
    {
      var rebelHouse = ReuseOrGenerateRebelHouse(starSystem);
      var champion = rebelHouse.GetCurrentHead();
      // Raises the champion to at least 10 action points without lowering a higher value.
      champion.SetActionPoints(Math.Max(10, champion.ActionPoints));
      this.Do(
        rebelHouse,
        champion,
        null,
        null,
        isSurprise);
    }

    /// <summary>
    /// Main rebellion flow: split forces, open the header update, settle surprise, run combat,
    /// apply the outcome, then add a risk event to the system. Callers pass a rebel house whose
    /// home system is the contested system.
    /// </summary>
    public void Do(
      House rebelHouse,
      Character blamedCharacter,
      Claim championedClaim,
      IEnumerable<MoralActOutcome> threatenedRebellionOutcomes,
      bool isSurprise)
    {
      // Captures heads, faction and legal rebel before combat, because combat and the outcome
      // handlers can change who rules and who heads each house.
      var starSystem = rebelHouse.HomeSystem;
      var rulingHouse = starSystem.RulingHouse;
      var originalRulerCurrent = rulingHouse.GetCurrentHead();
      var originalFaction = starSystem.Faction;
      var originalRebel = rebelHouse.LegalHead;
      var originalRebelCurrent = rebelHouse.GetCurrentHead();

      // Change military forces for combat
      var overallStrength = Military.GetStrength(rulingHouse);
      // If NextFloat gives values from 0 to 1, the ratio runs from 0.25 to 0.75. For example,
      // strength 100 with ratio 0.4 leaves the ruler 60 and gives the rebel 40, so the total is
      // kept.
      var splitRatio = (Game.Random.NextFloat() * .5f) + .25f;
      Military.SetStrength(rulingHouse, overallStrength * (1 - splitRatio));
      Military.SetStrength(rebelHouse, overallStrength * splitRatio);

      // Header update that the later nested updates fall under. It is closed at the end of Do,
      // after copying presentation from its last child.
      var rebellionParentEvent =
        Game.Events.OpenUpdate(
          @"Politics.SystemRebellionHeaderUpdate",
          ContextWhileOpen.DoesntProvideContext,
          StoryAbstraction.TightDependent);
      rebellionParentEvent.SetLocation(starSystem, @"StarSystem");

      // Makes the rebel house's heads and the heads of every ruling house in the system's faction
      // aware of each other.
      Visibility.EnsureMutualAwareness(
        rebelHouse.HeadList,
        originalFaction.GetRulingHouses()
          .SelectMany(h => h.HeadList));
      
      // Claim order is the championed claim, then the legal rebel head's ruling claim on the
      // system, then the current rebel head's claim. The result can still be null.
      Claim rebelClaim = championedClaim ?? originalRebel.Get<CharacterClaims>()
                           .GetRulingClaim(starSystem);

      if (rebelClaim == null)
      {
        rebelClaim = originalRebelCurrent.Get<CharacterClaims>()
          .GetRulingClaim(starSystem);
      }

      var combatContext = new CombatContext(Game);
      combatContext.AttackingHouse = rebelHouse;
      combatContext.DefendingHouse = rulingHouse;
      combatContext.StarSystem = rulingHouse.HomeSystem;
      // The ruler may ask for support without cost; the update names below pick the story text
      // shown for each support request, acceptance and refusal.
      combatContext.HasDefenderFreeSupportRequest = true;
      combatContext.AskForAttackSupportUpdateName = @"Politics.SystemRebellion.SupportRebelDecisionUpdate";
      combatContext.AskForDefenseSupportUpdateName = @"Politics.SystemRebellion.SupportRulerDecisionUpdate";
      combatContext.AttackSupportAcceptedUpdateName = @"Politics.SystemRebellion.AcceptedRebelSupportUpdate";
      combatContext.DefenseSupportAcceptedUpdateName = @"Politics.SystemRebellion.AcceptedRulerSupportUpdate";

      combatContext.AttackSupportRefusedUpdateName = @"Politics.SystemRebellion.RefusedRebelSupportUpdate";

      combatContext.DefenseSupportRefusedUpdateName = @"Politics.SystemRebellion.RefusedRulerSupportUpdate";

      combatContext.AssistInAttackNice = AssistRebelFavour;
      combatContext.AssistInDefenseNice = AssistRulerMoralAct;
      combatContext.AssistInAttackNasty = RefuseAssistRebelCrime;
      combatContext.AssistInDefenseNasty = RefuseAssistRulerCrime;

      // Without surprise, SurpriseLost runs at once, before combat, so its update and moral acts
      // come first. With surprise, the same call is handed to combat as a callback and runs only
      // if combat invokes it.
      if (!isSurprise)
      {
        combatContext.AttackerStartsWithSurprise = false;
        SurpriseLost(
          rebelHouse,
          championedClaim,
          rebelClaim,
          threatenedRebellionOutcomes);
      }
      else
      {
        combatContext.AttackerStartsWithSurprise = true;
        combatContext.SurpriseLost = () => SurpriseLost(
          rebelHouse,
          championedClaim,
          rebelClaim,
          threatenedRebellionOutcomes);
      }

      // The combat result decides the branch and supplies the ally lists used for shared
      // responsibility in the outcome emotions.
      var result = Combat.DoCombat(combatContext);

      if (result.WasAttackerWinner)
      {
        RebellionSucceeds(
          starSystem,
          rebelHouse,
          rebelClaim,
          result,
          blamedCharacter,
          originalRulerCurrent,
          originalRebelCurrent);
      }
      else
      {
        RebellionFails(
          starSystem,
          rebelHouse,
          rebelClaim,
          result,
          originalRulerCurrent,
          originalRebelCurrent);
      }

      // Adds a recently-rebelled event with -0.05 and -0.0025 to the system's change list, which
      // GetProb sums on later calls. It is added after either outcome.
      starSystem.Get<SystemRebellionComponent>()
        .AddEvent(
          @"Politics.SystemRebellion.RecentlyRebelledRiskFactor",
          -.05f,
          -.0025f);

      // Both steps must come last, after every child update has been opened and closed.
      Game.Events.CopyPresentationFromLastChild();
      Game.Events.CloseUpdate(rebellionParentEvent);
    }
    
    /// <summary>
    /// Announces the rebellion: opens an update naming rebel and ruler, makes the ruling house's
    /// heads feel the rebellion with the rebel solely responsible, adds a status event for the
    /// ruler, tracks any claim, and applies the moral outcome.
    /// </summary>
    private void SurpriseLost(
      House rebelHouse,
      Claim championedClaim,
      Claim rebelClaim,
      IEnumerable<MoralActOutcome> threatenedRebellionOutcomes)
    {
      // Reads the houses' state at call time, since in the surprise case this runs during combat
      // rather than before it.
      var rulingHouse = rebelHouse.HomeSystem.RulingHouse;
      var originalRuler = rulingHouse.LegalHead;
      var originalRulerCurrent = rulingHouse.GetCurrentHead();
      var originalRebelCurrent = rebelHouse.GetCurrentHead();
      
      var rebellionParentEvent =
        Game.Events.OpenUpdate(
          @"Politics.SystemRebellion.SystemRebellionUpdate",
          ContextWhileOpen.Normal,
          StoryAbstraction.TightDependent);
      rebellionParentEvent.SetLocation(rulingHouse.HomeSystem, null);
      rebellionParentEvent.AddRelatedCharacter(
        originalRebelCurrent,
        MinimumImportance.High,
        @"Rebel");
      rebellionParentEvent.AddRelatedCharacter(
        originalRulerCurrent,
        MinimumImportance.High,
        @"Ruler");
      rebellionParentEvent.SetParameter(
        @"StarSystem",
        rulingHouse.HomeSystem);
      
      Emotion.AddEventEmotion(
        rebellionParentEvent,
        @"SystemRebellionEmotion",
        rulingHouse.HeadList,
        ResponsibleParty.Solely(originalRebelCurrent),
        1);
      SocialStatusDom.AddEvent(
        @"Politics.SystemRebelledStatusEvent",
        rebellionParentEvent,
        originalRulerCurrent);
      
      if (rebelClaim != null)
      {
        // The claimant is added only when the claiming entity is a Character; the as-cast gives
        // null otherwise.
        rebellionParentEvent.AddRelatedCharacter(
          rebelClaim.ClaimingEntity as Character,
          MinimumImportance.High);
        ClaimsDom.TrackPressedClaim(rebellionParentEvent, rebelClaim);
      }
      

      // Assign moral outcomes
      if (threatenedRebellionOutcomes == null)
      {
        Morality.TriggerMoralActs(
          rebellionParentEvent,
          SystemRebellionCrime.GetMoralActs(
            originalRebelCurrent,
            originalRuler,
            championedClaim),
          false);
      }
      else
      {
        SystemRebellionCrime.ThreatToActual(threatenedRebellionOutcomes);
      }

      Game.Events.CloseUpdate(rebellionParentEvent);
    }

    

    /// <summary>
    /// Each non-ruling resident house with a living current head and approval toward the ruler
    /// below 0.1 becomes a candidate with a weight. One extra weight of 1.2 stands for generating a
    /// new house. The weight list and house list grow in step, so the returned index equal to the
    /// candidate count means a new house.
    /// </summary>
    private House ReuseOrGenerateRebelHouse(StarSystem starSystem)
    {
      var currentRuler = starSystem.GetCurrentRuler();
      
      var rebelHouseList = new List<House>();
      var weightList = new List<float>();

      foreach (var house in starSystem.ResidentHouseList)
      {
        if (house.IsRuling())
        {
          // Continue.
        }
        else
        {
          var rebelHouseHead = house.GetCurrentHead();
          if (rebelHouseHead.IsAlive())
          {
            // Calculate the likelihood this rebel house might be persuaded to rebel.
            var rebelApproval =  Relationships.GetApprovalTowards(
              rebelHouseHead,
              currentRuler);
            var kinship = Kinship.CalculateAdjKinshipFactor(
              rebelHouseHead,
              currentRuler,
              false);
            var previousCrimeWeight = 0f;
            using (var crimeList = Morality.GetCrimesThatCanBePunished(
              currentRuler,
              rebelHouseHead))
            {
              for (var i = 0; i < crimeList.Count; i++)
              {
                previousCrimeWeight += crimeList[i].Strength;
              }
            }
            // The cast to int truncates, so a claim strength of 0.9 counts as 0.
            var claimStrength =
              (int)rebelHouseHead.Get<CharacterClaims>()
                .GetRulingClaimStrength(starSystem);

            if (rebelApproval < .1f)
            {
              rebelHouseList.Add(house);
              // Worked example: approval -0.5, kinship 0.2, crime strengths totalling -0.3, 4
              // living members and claim strength 1 give 1.5 × 0.8 × 4 × 1.4 × 2 = 13.44, against
              // 1.2 for a new house. Hostility, weak kinship, punishable crimes, house size and
              // claim strength all raise the weight.
              var weight =
                Math.Max(0, 1 - rebelApproval) *
                Math.Max(0, 1 - kinship) *
                ((1 + (Math.Abs(previousCrimeWeight) * 10))) *
                (1 + (house.LivingMemberList.Count() * .1f)) * (1 + claimStrength);

              // Checks that the product stays non-negative before it is passed to the weighted
              // choice.
              Error.Assert(weight >= 0);

              weightList.Add(weight);
            }
          }
        }
      }

      // Weight for generating a new house instead of reusing a resident one.
      weightList.Add(1.2f);

      var selectedHouse = Game.Probability.WeightedOutcome(weightList);
      
      if (selectedHouse < rebelHouseList.Count)
      {
        return rebelHouseList[selectedHouse];
      }
      
      Game.Telemetry.IncrementCounter(@"NewHouseGeneratedForSystemRebellion");

      // The new house is generated with members and a head, so the caller can read its current
      // head at once; the args object is disposed after use.
      using (var args = NewHouseArgs.Get(starSystem))
      {
        args.GenerateMembersAndHead = true;
        return PoliticsDom.GenerateNew.NewHouse(args);
      }
    }

    /// <summary>
    /// Hands the system to the winner: emotions for both sides, picking the new ruling house,
    /// setting it, checking game over, and handling capital seizure. After the update closes, the
    /// winner may be pressed to grant a championed claim.
    /// </summary>
    private void RebellionSucceeds(
      StarSystem starSystem,
      House rebelHouse,
      Claim championedClaim,
      CombatResult combatResult,
      Character blamedCharacter,
      Character originalRuler,
      Character originalRebel)
    {
      var originalSystemOwner = starSystem.RulingHouse;
      // Nothing changes if the rebel house already rules or has lost its home system.
      if (originalSystemOwner == rebelHouse ||
          rebelHouse.HomeSystem == null)
      {
        return;
      }

      var originalFaction = starSystem.Faction;
      var originalLeader = originalFaction.GetCurrentLeader();

      var rebellionSucceededUpdate =
        Game.Events.OpenUpdate(
          @"Politics.SystemRebellion.RebellionSucceededUpdate.Pre",
          ContextWhileOpen.Normal,
          StoryAbstraction.TightDependent);
      rebellionSucceededUpdate.SetLocation(
        starSystem,
        @"StarSystem");
      rebellionSucceededUpdate.AddRelatedCharacter(
        originalRebel,
        MinimumImportance.Low,
        @"Rebel");
      rebellionSucceededUpdate.AddRelatedCharacter(
        originalRuler,
        MinimumImportance.Medium,
        @"Ruler");
      
      Emotion.AddEventEmotion(
        rebellionSucceededUpdate,
        @"RebellionWinnerEmotion",
        rebelHouse.HeadList,
        ResponsibleParty.Equal(combatResult.AttackerAllies, .5f),
        1);
      
      Emotion.AddEventEmotion(
        rebellionSucceededUpdate,
        @"RebellionLoserEmotion",
        originalSystemOwner.HeadList,
        ResponsibleParty.Solely(originalRebel),
        1);
      SocialStatusDom.AddEvent(
        @"Politics.SystemRebellionSuccessfulEvent",
        rebellionSucceededUpdate,
        originalRebel);

      // A claim whose claimant is dead is no longer pursued.
      if (championedClaim != null && !championedClaim.ClaimantController.IsAlive())
      {
        championedClaim = null;
      }

      // The ruling house may differ from the rebel house when a living claimant's claim on this
      // system was championed.
      var newHouse = IdentifyNewRulingHouse(
        originalSystemOwner,
        rebelHouse,
        championedClaim,
        blamedCharacter);

      // A different new ruling house also counts as a winner, with responsibility shared between
      // the attacker allies and the rebel at 0.5 each.
      if (rebelHouse != newHouse)
      {
        Emotion.AddEventEmotion(
          rebellionSucceededUpdate,
          @"RebellionWinnerEmotion",
          newHouse.HeadList,
          ResponsibleParty.Equal(combatResult.AttackerAllies, .5f)
            .ChainAddRange(ResponsibleParty.Solely(originalRebel, .5f)),
          1);
      }
      
      // The game-over check runs after the ruling house changes, so it sees the new ownership.
      CoreDom.EdgeChanges.SetRulingHouse(newHouse);
      CoreDom.PlayerManagement.CheckForGameOver();

      rebellionSucceededUpdate.AddRelatedCharacter(
        newHouse.GetCurrentHead(),
        MinimumImportance.Low,
        @"NewRuler");
      rebellionSucceededUpdate.ResetPrimaryCharacter(newHouse.GetCurrentHead());
      
      // When the capital is seized by a rebellion, the event cascades affecting faction(s).
      if (starSystem.IsCapitalSystem())
      {
        Emotion.AddEventEmotion(
          rebellionSucceededUpdate,
          @"LostIndependenceEmotion",
          originalFaction.LeaderList,
          ResponsibleParty.Solely(originalRebel),
          1);

        var claimsOnCapital =
          newHouse.LegalHead.Get<CharacterClaims>()
            .GetLeadingClaim(originalFaction);

        if (claimsOnCapital == null)
        {
          // The update name depends on whether the capital was the faction's only system or the
          // faction breaks into pieces.
          if(originalFaction.SystemList.Count == 1)
          {
            rebellionSucceededUpdate.UpdateName = @"Politics.SystemRebellion.CapitalRebellionSucceededUpdate";
          }
          else
          {
            rebellionSucceededUpdate.UpdateName = @"Politics.SystemRebellion.CapitalRebellionSucceededUpdate.Frag";
          }

          if (originalFaction.League != null)
          {
            // The league is disbanded when the faction is its master, or when only two factions
            // are in it, since splintering would leave it too small.
            if (originalFaction.IsMasterFaction() ||
                originalFaction.League.FactionList.Count() == 2)
            {
              PoliticsDom.League.DisbandLeague(originalFaction.League);
            }
          }

          PoliticsDom.Faction.SplinterFaction(
            originalFaction,
            starSystem,
            false,
            originalLeader);
        }
        else
        {
          rebellionSucceededUpdate.UpdateName = @"Politics.SystemRebellion.CapitalRebellionSucceededUpdate";
        }
      }
      else
      {
        rebellionSucceededUpdate.UpdateName = @"Politics.SystemRebellion.RebellionSucceededUpdate";
      }

      Game.Events.CloseUpdate(rebellionSucceededUpdate);

      // If the victor is not the claimant, attempt to make their claim.
      if(championedClaim != null &&
        championedClaim.ClaimantController != championedClaim.CurrentExerciser &&
        !ClaimsDom.Pressing.CanPressDirectly(championedClaim, championedClaim.ClaimantController) &&
        ClaimsDom.Pressing.CanDemand(
         championedClaim,
         championedClaim.ClaimantController,
         newHouse.GetCurrentHead()))
      {
        ClaimsDom.PressClaimDemand.DynamicDemand(
          championedClaim.ClaimantController,
          newHouse.GetCurrentHead(),
          championedClaim,
          blamedCharacter);
      }
      
    }

    /// <summary>
    /// Defaults to the rebel house. For a character claim on control of this system, a legal
    /// claimant's own house takes over. An illegal claimant gets a newly generated house, is moved
    /// into it, and is appointed its head by the rebel's current head, blamed on the given
    /// character.
    /// </summary>
    private House IdentifyNewRulingHouse(
      House existingRulingHouse,
      House rebelHouse,
      Claim championedClaim,
      Character blamedCharacter)
    {
      var newHouse = rebelHouse;

      if (championedClaim is CharacterClaim claim &&
          claim.RelatesToControlOf(existingRulingHouse.HomeSystem))
      {
        if (claim.Claimant.IsLegal())
        {
          newHouse = claim.Claimant.House;
        }
        else
        {
          using (var args = NewHouseArgs.Get(existingRulingHouse.HomeSystem))
          {
            
            newHouse = PoliticsDom.GenerateNew.NewHouse(args);
          }

          PoliticsDom.House.ChangeHouse(
            claim.Claimant,
            newHouse,
            null);
          PoliticsDom.Head.AppointHead.Appoint(
            rebelHouse.GetCurrentHead(),
            claim.Claimant,
            newHouse,
            blamedCharacter);
        }
      }

      return newHouse;
    }

    /// <summary>
    /// Keeps the system with its owner: moves the rebel's military to the owner, weakens any
    /// championed claim, and records winner and loser emotions plus a status event for the ruler.
    /// </summary>
    private void RebellionFails(
      StarSystem starSystem,
      House rebelHouse,
      Claim championedClaim,
      CombatResult combatResult,
      Character originalRuler,
      Character originalRebel)
    {
      var originalSystemOwner = starSystem.RulingHouse;
      // Skips everything when the rebel house already rules the system.
      if (originalSystemOwner == rebelHouse)
      {
        return;
      }

      var rebellionFailedUpdate =
        Game.Events.OpenUpdate(
          @"Politics.SystemRebellion.RebellionFailedUpdate",
          ContextWhileOpen.Normal,
          StoryAbstraction.TightDependent);
      rebellionFailedUpdate.SetLocation(
        originalSystemOwner.HomeSystem,
        @"StarSystem");
      rebellionFailedUpdate.AddRelatedCharacter(
        originalRuler,
        MinimumImportance.High,
        @"Ruler");
      rebellionFailedUpdate.AddRelatedCharacter(
        originalRebel,
        MinimumImportance.Medium,
        @"Rebel");

      // Returns the forces split off in Do from the rebel house to the owner.
      Military.Transfer(rebelHouse, originalSystemOwner);

      if (championedClaim != null)
      {
        championedClaim.Weaken();
      }
      
      Emotion.AddEventEmotion(
        rebellionFailedUpdate,
        @"RebellionWinnerEmotion",
        originalSystemOwner.HeadList,
        ResponsibleParty.Equal(combatResult.DefenderAllies, .5f),
        1);
      
      Emotion.AddEventEmotion(
        rebellionFailedUpdate,
        @"RebellionLoserEmotion",
        rebelHouse.HeadList,
        ResponsibleParty.Solely(originalRuler),
        1);
      
      SocialStatusDom.AddEvent(
        @"Politics.SystemRebellionCrushedEvent",
        rebellionFailedUpdate,
        originalRuler);

      Game.Events.CloseUpdate(rebellionFailedUpdate);
    }

    /// <summary>
    /// Direct pressing is allowed only for a RulingClaim when the actor is current, is not a ruler,
    /// and lives in the claimed system. In that case the actor's own house can rebel there.
    /// </summary>
    bool IClaimPressingActionFactory.CanPressDirectly(
      Character actor,
      Claim claim)
    {
      var claimantClaim = claim as RulingClaim;
      return claimantClaim != null &&
             actor.IsCurrent() && 
             !actor.IsRuler() &&
             claimantClaim.ClaimedSystem == actor.GetHomeSystem();
    }

    Character IClaimPressingActionFactory.GetLoserIfPressedSuccessfully(
      Character actor,
      Claim claim)
    {
      // The loser of a successful press is whoever now exercises the claim.
      return claim.CurrentExerciser;
    }

    /// <summary>
    /// Accepting the demand starts a rebellion with no surprise, using the accepting character's
    /// house as the rebel house and the given ruling claim as the championed claim. The choice
    /// shows the claimant and the claimed system.
    /// </summary>
    DecisionChoice IClaimPressingActionFactory.GetAcceptDemandChoice(
      Character blamedCharacter,
      Character acceptingCharacter,
      Claim claim)
    {
      var rulingClaim = claim as RulingClaim;
      return
        new DecisionChoice(
          Game,
          @"Politics.GiveSystem.DemandedChoice",
          () => Do(acceptingCharacter.House, blamedCharacter, rulingClaim, null, false),
          new DecisionChoice.Config
          {
            ParameterDictionary = new Dictionary<string, object>
            {
              { @"TargetCharacter", rulingClaim.Claimant },
              { @"TargetSystem", rulingClaim.ClaimedSystem }
            },
            WeightCalculation = AcceptClaimDemandWeight
          });
    }

    /// <summary>
    /// Championing a claim starts a surprise rebellion by the actor's house, with the actor as the
    /// blamed character.
    /// </summary>
    void IClaimPressingActionFactory.Champion(
      Character actor,
      Claim claim)
    {
      Do(actor.House, actor, claim, null, true);
    }

    /// <summary>
    /// Gives the moral acts of a rebellion against the legal ruler of the actor's home system, for
    /// use before the champion action is taken.
    /// </summary>
    IEnumerable<MoralAct> IClaimPressingActionFactory.GetChampionMoralActs(
      Character actor,
      Claim claim)
    {
      return SystemRebellionCrime.GetMoralActs(
        actor, 
        actor.House.HomeSystem.GetLegalRuler(),
        claim);
    }
    
    /// <summary>
    /// Does no setup; all wiring happens in Awake.
    /// </summary>
    public SystemRebellionDom()
    {
      
    }
  }

}
