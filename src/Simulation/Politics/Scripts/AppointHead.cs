/*
 * Decides who becomes head of a house and carries out the appointment. Helper filters pick
 * candidates from the appointer's known or related characters by liveness, current office and a
 * relationship rule. AppointDecision may first offer a move to a better-claimed system, then
 * builds one weighted choice per eligible candidate, creating a new character when nobody
 * qualifies; each choice's callback calls Appoint. Appoint records the event, triggers favour
 * moral acts for illegitimate or outranked picks, and hands the house over. The calculation trees
 * are built once in the constructor and reused by every decision this instance opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Map;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts {
  internal class AppointHead {
    private Game Game;
    private ClaimsDom Claims;
    private PoliticsDom PoliticsDom;
    private CoreDom CoreDom;
    private KinshipDom KinshipDom;
    private MoralityDom MoralityDom;

    public AppointHead(Game game) {
      Game = game;
      Claims = Game.Domains.Get<ClaimsDom>();
      PoliticsDom = Game.Domains.Get<PoliticsDom>();
      CoreDom = Game.Domains.Get<CoreDom>();
      KinshipDom = Game.Domains.Get<KinshipDom>();
      MoralityDom = Game.Domains.Get<MoralityDom>();

      // One weight per choice: accepting the move weighs the target's infrastructure level over
      // the actor's, refusing weighs 1.5, so a target at level 4 against a home at level 2 weighs
      // 2 against 1.5.
      OpportunityToMoveDecisionWeights = new() {
        new Multiply(
          new Divide(
            new InfrastructureLevelCalc(Game, "Target"),
            new InfrastructureLevelCalc(Game, "Actor")
          )
        ),
        new ConstantValue(1.5f),
      };

      // The candidate weight adds three terms and squares the sum: a mapped approval score between
      // actor and candidate, a mapped term from the candidate's revengeable crimes, and a kinship
      // factor. Squaring widens gaps, so sums of 2 and 3 give weights of 4 and 9.
      ChooseHeadChoiceWeightCalculation = new Square(
        new Sum(
          new LinearMapClamp(
            new AdjSumMutualApprovals(Game, "Actor", "Candidate"),
            -2,
            2,
            0,
            4
          ),
          new LinearMapClamp(
            new RevengeableCrimesCalc(Game, "Candidate"),
            -20,
            -4,
            0,
            1
          ),
          new AdjKinshipFactor(Game, "Actor", "Candidate")
        )
      );
    }

    /// <summary>
    /// The faction is only checked for being alive; candidates come from the appointer's known
    /// characters. The query is lazy, so it reads game state each time it is enumerated, and Except
    /// also drops duplicates.
    /// </summary>
    public IEnumerable<Character> GetCharactersThatCanBeAppointedToLeader(
      Character appointingCharacter,
      Faction faction,
      IEnumerable<Character> invalidAsAppointees
    ) {
      if (!faction.IsAlive()) {
        return Enumerable.Empty<Character>();
      }

      var iter = appointingCharacter.KnownCharacterList.Where(
        c => CanBeAppointedRuler(c) && HasRelationshipToAppointTargetHead(appointingCharacter, c)
      );

      if (!invalidAsAppointees.IsNullOrEmpty()) {
        iter = iter.Except(invalidAsAppointees);
      }

      return iter;
    }

    /// <summary>
    /// Unlike the lazy getters, this fills a list at once from the appointer's relationship targets
    /// and keeps whatever the passed list already held; when none is passed, a pooled list is
    /// taken. An unpopulated system returns the list untouched. The appointer goes last and skips
    /// the relationship rule, which sharing their own house would pass anyway.
    /// </summary>
    public IList<Character> AppendCharactersThatCanBeAppointedToRuler(
      Character appointingCharacter,
      StarSystem starSystem,
      IEnumerable<Character> invalidAsAppointees,
      IList<Character> appointableList = null
    ) {
      appointableList ??= PooledList<Character>.Get(4);

      invalidAsAppointees = invalidAsAppointees ?? ExtraCollections.EmptyList<Character>();

      if (starSystem.IsPopulated()) {
        var targetCharacterList = appointingCharacter.RelationshipList;
        for (var index = 0; index < targetCharacterList.Count; index++) {
          var characterRelationship = targetCharacterList[index];

          var c = characterRelationship.TargetCharacter;
          if (CanBeAppointedRuler(c) &&
              HasRelationshipToAppointTargetHead(appointingCharacter, c) &&
              !invalidAsAppointees.Contains(c)) {
            appointableList.Add(c);
          }
        }

        if (CanBeAppointedRuler(appointingCharacter) && !invalidAsAppointees.Contains(appointingCharacter)) {
          appointableList.Add(appointingCharacter);
        }
      }

      return appointableList;
    }

    /// <summary>
    /// Same lazy filter as the leader getter, but with the head rule for the given house and no
    /// faction check.
    /// </summary>
    public IEnumerable<Character> GetCharactersThatCanBeAppointedToHead(
      Character appointingCharacter,
      House house,
      IEnumerable<Character> invalidAsAppointees
    ) {
      var iter = appointingCharacter.KnownCharacterList.Where(
        c => CanBeAppointedHead(c, house) && HasRelationshipToAppointTargetHead(appointingCharacter, c)
      );

      if (!invalidAsAppointees.IsNullOrEmpty()) {
        iter = iter.Except(invalidAsAppointees);
      }

      return iter;
    }

    /// <summary>
    /// Single-character versions of the list filters, for validating one pick without building a
    /// list.
    /// </summary>
    public bool CanBeAppointedToRuler(Character appointingCharacter, Character character, StarSystem starSystem) {
      return starSystem.IsPopulated()
             && CanBeAppointedRuler(character)
             && HasRelationshipToAppointTargetHead(appointingCharacter, character);
    }

    public bool CanBeAppointedToHead(Character appointingCharacter, Character character, House house) {
      return CanBeAppointedHead(character, house)
             && HasRelationshipToAppointTargetHead(appointingCharacter, character);
    }

    /// <summary>
    /// A ruler qualifies only when not legal; a non-ruler qualifies whatever their legality, and
    /// PoliticsDom's head rule must also allow them.
    /// </summary>
    private bool CanBeAppointedRuler(Character character) => character.IsAlive()
                                                             && (!character.IsRuler() || !character.IsLegal())
                                                             && PoliticsDom.Head.CanBeCurrentHead(character);

    /// <summary>
    /// A legal head passes the middle test only when the house is ruling and they are not a ruler;
    /// anyone who is not a head, or not legal, passes it outright.
    /// </summary>
    private bool CanBeAppointedHead(Character character, House house) => character.IsAlive()
                                                                         && ((house.IsRuling() && !character.IsRuler())
                                                                           || !character.IsHead()
                                                                           || !character.IsLegal())
                                                                         && PoliticsDom.Head.CanBeCurrentHead(
                                                                           character
                                                                         );

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, a shared house passes on its own, while every
    /// other link (kin, same faction, or an archon appointer sharing a league) also needs the
    /// target to be legal.
    /// </summary>
    private bool HasRelationshipToAppointTargetHead(Character character, Character targetCharacter) {
      return character.House == targetCharacter.House
             || targetCharacter.IsLegal()
             && (
               KinshipDom.AreKinRelated(character, targetCharacter)
               || targetCharacter.GetFaction() == character.GetFaction()
               || character.IsArchon() && targetCharacter.GetLeague() == character.GetLeague()
             );
    }

    private List<ICalculationNode> OpportunityToMoveDecisionWeights;
    /// <summary>
    /// Every candidate choice gets this same node; what sets them apart is the Candidate each
    /// choice adds to its context.
    /// </summary>
    private ICalculationNode ChooseHeadChoiceWeightCalculation;

    public void AppointDecision(
      bool allowLegalSwitchBasedOnClaim,
      Character appointingCharacter,
      StarSystem starSystem,
      House house,
      IEnumerable<Character> invalidAsAppointees = null,
      IEnumerable<Character> additionalCandidates = null,
      IMoralActFactory moralActFactory = null
    ) {
      // The current edge is captured so each choice callback can restore it, since
      // SetNextChildEdge below replaces it.
      var mustResolveCB = Game.Events.NextChildAbstraction;

      // Checking if we can switch
      if (allowLegalSwitchBasedOnClaim && house.IsRuling()) {
        var legalHead = appointingCharacter.GetLegalHead();
        if (legalHead.IsRuler()) {
          var claims = legalHead.Get<CharacterClaims>();
          if (claims.GetRulingClaimStrength(starSystem) > claims.GetRulingClaimStrength(legalHead.GetHomeSystem())) {
            var homeSystem = legalHead.GetHomeSystem();

            SystemSwitchDecision(appointingCharacter, starSystem);

            if (legalHead.GetHomeSystem() == starSystem) {
              starSystem = homeSystem;
              house = starSystem.RulingHouse;
            }
          }
        }
      }

      Game.Events.SetNextChildEdge(StoryAbstraction.TightDependent);
      var availableChildrenList = GetCharactersThatCanBeAppointedToHead(appointingCharacter, house, invalidAsAppointees);
      if (!additionalCandidates.IsNullOrEmpty()) {
        // Union also removes duplicates. The result stays lazy and is re-evaluated by each Any and
        // foreach below, so eligibility must not change between these passes or the weight and
        // choice counts could differ.
        availableChildrenList = availableChildrenList.Union(additionalCandidates);
      }

      // With no candidates, an adult of random sex is created in the appointer's own house and the
      // query is run again. Additional candidates need no re-adding, since reaching here means
      // there were none.
      if (!availableChildrenList.Any()) {
        var characterHouse = appointingCharacter.House;
        CoreDom.NodeChanges.CreateCharacter(
          minAgeInYears: PersonalDom.AdultAge,
          maxAgeInYears: MarriageEvent.AristocratMaxAge,
          sex: (BiologicalSex?) Game.Random.Next(2),
          null,
          null,
          characterHouse
        );
        availableChildrenList =
          GetCharactersThatCanBeAppointedToHead(appointingCharacter, house, invalidAsAppointees);
      }

      if (!availableChildrenList.Any()) {
        FrameworkExtensions.DebugBreak();
      }

      // One weight per candidate, in the same order as the choices added below, so the two lists
      // line up by position.
      var weights = new List<ICalculationNode>();
      foreach (var character in availableChildrenList) {
        weights.Add(ChooseHeadChoiceWeightCalculation);
      }

      var decision = new Decision(appointingCharacter, weights, null);
      foreach (var availableCandidate in availableChildrenList) {
        var refList = new Dictionary<string, object>();
        refList["Character"] = appointingCharacter;
        refList["StarSystem"] = starSystem;
        refList["House"] = house;
        refList["IsRulingHouse"] = house.IsRuling();
        refList["Candidate"] = availableCandidate;

        // Favour outcomes for making this candidate head are always listed; acts from an optional
        // factory are added on top.
        var moralActList = PoliticsDom.MakeHeadFavour.GetOutcomes(appointingCharacter, availableCandidate);
        if (moralActFactory != null) {
          moralActList =
            moralActList.Concat(MoralityDom.GetOutcomes(moralActFactory.GetMoralActs(appointingCharacter, availableCandidate, null)));
        }
        decision.AddChoice(
          new DecisionChoice(
            Game,
            "HeadManagement.ChooseHead",
            () => {
              // Restores the captured edge, and blames the appointer for any moral acts Appoint
              // triggers.
              Game.Events.SetNextChildEdge(mustResolveCB);
              Appoint(appointingCharacter, availableCandidate, house, blamedCharacter: appointingCharacter);
            },
            new DecisionChoice.Config {
              RelatedCharacterList = new() {availableCandidate},
              ParameterDictionary = refList,
              MoralActOutcomes = moralActList,
              ExtendContext = new() {{"Candidate", availableCandidate}},
              TitleKey = house.IsRuling() ? "HeadManagement.ChooseHead.Ruling.Title" : "HeadManagement.ChooseHead.Title"
            }
          )
        );
      }

      if (!decision.GetChoices().Any()) {
        FrameworkExtensions.DebugBreak();
      }

      var update = Game.Events.OpenUpdate(
        house.IsRuling() ? "MustAppointAnotherDecisionUpdate.Ruling" : "MustAppointAnotherDecisionUpdate",
        ContextWhileOpen.Normal,
        StoryAbstraction.TightDependent
      );
      update.SetLocation(starSystem);
      update.AddRelatedCharacter(appointingCharacter, "AppointingCharacter");
      update.SetParameter("House", house);

      Game.Events.CloseAsDecision(update, decision, true);
    }

    /// <summary>
    /// Moral acts fire only when the pick is not legal or the house outranks the pick's own house,
    /// and the pick is neither the appointer nor the blamed character. The house then transfers to
    /// the pick; if the appointer is the pick's master, trespasses between them are forgiven. The
    /// update is opened first and closed last so every change happens while it is open.
    /// </summary>
    public void Appoint(Character appointingCharacter, Character character, House house, Character blamedCharacter) {
      var update = Game.Events.OpenUpdate(
        house.IsRuling() ? "AppointedHeadUpdate.Ruler" : "AppointedHeadUpdate",
        ContextWhileOpen.Normal,
        StoryAbstraction.TightDependent
      );
      update.SetLocation(house.HomeSystem, "StarSystem");
      update.AddRelatedCharacter(appointingCharacter, "Character");
      update.AddRelatedCharacter(
        character,
        minImportance: MinimumImportance.Medium,
        useParameterName: "LegalHead"
      );

      if ((!character.IsLegal() || CoreDom.Traversal.IsGreaterInRank(house, character.House) > 0)
          && appointingCharacter != character
          && blamedCharacter != character) {
        PoliticsDom.MakeHeadFavour.TriggerMoralActs(
          update,
          actor: blamedCharacter,
          targetCharacter: character
        );
      }

      PoliticsDom.House.TransferHouse(house, character, appointingCharacter, notLossIfPlayerHouse: false);

      if (CoreDom.Traversal.IsMaster(appointingCharacter, character)) {
        PoliticsDom.ChangeMasterSubject.ForgiveTrespasses(appointingCharacter, character);
      }


      Game.Events.CloseUpdate(update);
    }

    /// <summary>
    /// Offers the appointer's house a move to the given system. Accept and refuse take the two
    /// shared weights in that order, and both choices suggest the target and the current home.
    /// </summary>
    private void SystemSwitchDecision(Character appointingCharacter, StarSystem starSystem) {
      var update = Game.Events.OpenUpdate(
        "OpportunityToMoveHouseDecisionUpdate",
        ContextWhileOpen.Normal,
        StoryAbstraction.TightDependent
      );
      update.SetLocation(appointingCharacter.Location);
      update.SetParameter("TargetSystem", starSystem);
      update.SetParameter("Actor", appointingCharacter);

      var decision = new Decision(
        appointingCharacter,
        OpportunityToMoveDecisionWeights,
        new() {{ "Target", starSystem }}
      );

      decision.AddChoice(
        new(Game,
          "HeadManagement.SwitchSystem.AcceptChoice",
          () => {
            var update = Game.Events.OpenUpdate(
              "OpportunityToMoveHouseTakenUpdate",
              StoryAbstraction.LeakyDependent,
              ContextWhileOpen.Normal,
              StoryAbstraction.TightDependent
            );
            update.SetLocation(starSystem, "TargetSystem");
            update.AddRelatedCharacter(
              appointingCharacter,
              minImportance: MinimumImportance.Medium,
              useParameterName: "Character"
            );
            
            // The leading flag, old home and target's ruling house are read before any change,
            // since moving the home and setting the ruling house alter them. The old ruling house
            // is merged into the appointer's, a new ruling house is generated for the vacated
            // home, and a leading house also makes the target its capital.
            var engagedToHead = appointingCharacter.House.IsLeading();
            var oldHome = appointingCharacter.House.HomeSystem;

            var conquestCB = starSystem.RulingHouse;
            CoreDom.EdgeChanges.ChangeHomeSystemOfHouse(appointingCharacter.House, starSystem);
            
            CoreDom.EdgeChanges.SetRulingHouse(appointingCharacter.House);
            PoliticsDom.House.MergeHouse(appointingCharacter.House, conquestCB, appointingCharacter);
            using (var args = NewHouseArgs.Get(oldHome)) {
              args.SetAsRulingHouse = true;
              PoliticsDom.GenerateNew.NewHouse(args);
            }

            if (engagedToHead) {
              CoreDom.EdgeChanges.SetCapitalSystem(starSystem);
            }

            Game.Events.CloseUpdate(update);
          },
          new() {
            ParameterDictionary = update.GetParameterDictionary(),
            SuggestedInfoList = new() {
              new(starSystem),
              new(appointingCharacter.House.HomeSystem),
            },
          }
        )
      );

      // Refusing changes nothing.
      decision.AddChoice(
        new(
          Game,
          "HeadManagement.SwitchSystem.RefuseChoice",
          () => { },
          new() {
            ParameterDictionary = update.GetParameterDictionary(),
            SuggestedInfoList = new() {
              new(starSystem),
              new(appointingCharacter.House.HomeSystem),
            },
          }
        )
      );

      Game.Events.CloseAsDecision(update, decision, false);
    }

  }
}
