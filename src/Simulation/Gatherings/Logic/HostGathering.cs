/*
 * Runs a house's gathering from the host's choice through to its end. For a major gathering,
 * HostMajorDecision builds a two-choice AI decision: accepting runs HostMajor, and refusing runs
 * RefuseToHostMajorGathering. HostMajor and HostMinor both pick invites and then guests, and step
 * through a fixed series of story stages with an EarlyDepartures check after each one, every step
 * after Preparation guarded by IsRuined. Only the major path holds a martial contest and hands off
 * to GatheringConclusion. The minor path instead wraps its stages in a story update of its own.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Logic {
  using Telmetra.StarDynasties.Engine;
  using Telmetra.StarDynasties.Engine.AI.CalculationTree;
  using Telmetra.StarDynasties.Engine.Evaluator;
  using Telmetra.StarDynasties.Engine.Politics.AI;
  using Telmetra.StarDynasties.Engine.Simulation.EconomySys.MoneyPrudency;
  using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
  using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
  using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
  using System.Collections.Generic;
  using Telmetra.StarDynasties.Engine.Actions;
  using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
  using Telmetra.StarDynasties.Engine.Simulation.Gatherings.StoryEvents;
  using System;
  using System.Linq;

  internal class HostGathering {
    private readonly Game Game;
    private readonly GatheringsDom GatheringsDom;
    private readonly EmotionDom EmotionDom;
    private readonly SocialStatusDom SocialStatusDom;

    /// <summary>
    /// Weights for the host's decision, listed in the same order in which HostMajorDecision adds
    /// its choices: accept, then refuse. The first weight is a Heaviside node over a sum of terms;
    /// the second is a tiny constant.
    /// </summary>
    private readonly List<ICalculationNode> HostDecisionWeights;

    public HostGathering(Game game) {
      this.Game = game;
      this.GatheringsDom = this.Game.Domains.Get<GatheringsDom>();
      this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
      this.SocialStatusDom = this.Game.Domains.Get<SocialStatusDom>();
      // The sum starts at 0.5 and subtracts MoneyPrudency of the base hosting money and half the
      // MoneyPrudency of the SpendAmount reference. It then adds a political comfort term built on
      // 0.2, and the actor's adjusted average approval toward HonoredGuests passed through
      // LinearMap with bounds -1, 1, -0.25 and 0.25. Finally it adds 0.125 each for the Friendly
      // and Proud traits.
      this.HostDecisionWeights = new List<ICalculationNode>() {
        new Heaviside(new Sum(
          new ConstantValue(0.5f),
          new Multiply(
            -1f,
            new MoneyPrudency(
              this.Game,
              Gathering.BaseHostingCost.Money)),
          new Multiply(
            -0.5f,
            new MoneyPrudency(
              this.Game,
              "SpendAmount")),
          new FactorPoliticalComfortHeuristic(this.Game, new ConstantValue(0.2f)),
          new LinearMap(
            new AdjAvgApprovalTo(this.Game, "Actor", "HonoredGuests"),
            -1f,
            1f,
            -0.25f,
            0.25f),
          new Multiply(
            0.125f,
            new HasTrait<Friendly>(this.Game, "Actor")),
          new Multiply(
            0.125f,
            new HasTrait<Proud>(this.Game, "Actor")))),
        new ConstantValue(0.00001f)
      };
    }

    public void HostMajorDecision(Gathering gathering) {
      // The invitation cost for the expected houses feeds both the story's AdditionalCost
      // parameter and the SpendAmount reference below.
      var inviationCost = this.GatheringsDom.ChooseInvites.GetCostOfInviting(gathering.ExpectedHouseList);
      var story = this.Game.Events.OpenUpdate(
        "Gatherings.HostDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      story.SetLocation(gathering.Host.Location, null);
      story.AddRelatedCharacter(gathering.Organizer, "Organizer");
      // Lists the current head of each expected house, sorted by last name.
      story.SetParameter(
        "ExpectedInviteeList",
        gathering.ExpectedHouseList.Select(h => h.GetCurrentHead()).OrderBy(c => c.LastName));
      story.SetParameter("AdditionalCost", inviationCost);
      story.SetParameter("Occasion", gathering.Occasion);

      // The RefList supplies the names the weight nodes read. SpendAmount is the base hosting
      // money plus the invitation money, and HonoredGuests is the honored character list.
      var decision = new Decision(
        gathering.Host,
        this.HostDecisionWeights,
        new RefList() {
          {"SpendAmount", Gathering.BaseHostingCost.Money + inviationCost.Money},
          {"HonoredGuests", gathering.HonoredCharacterList}
        });
      // Accepting costs the base hosting cost. When the host is also the organizer, it adds the
      // organizer AP cost capped at the host's current action points: with an AP cost of 3 and a
      // host holding 1, the added AP component is 1.
      decision.AddChoice(
        new DecisionChoice(
          this.Game,
          "Gatherings.Host.AcceptChoice",
          () => this.HostMajor(gathering),
          new DecisionChoice.Config {
            Cost = Gathering.BaseHostingCost + (gathering.Organizer == gathering.Host ? (new Cost(Math.Min(Gathering.OrganizerAPCost.AP, gathering.Host.ActionPoints), 0f)) : Cost.Free)
          }));
      // Refusing carries the refusal status event as the choice's configured SocialStatusEvent.
      // RefuseToHostMajorGathering adds an event under the same key when this choice runs.
      decision.AddChoice(
        new DecisionChoice(
          this.Game,
          "Gatherings.Host.RefuseChoice",
          () => this.RefuseToHostMajorGathering(gathering),
          new DecisionChoice.Config {
            SocialStatusEvent = SocialStatusEvent.Get(
              this.Game, "Gatherings.RefuseToHostStatusEvent", null, gathering.Host)
          }));

      // Both choices hold lambdas over this gathering, so the chosen path runs only through the
      // decision.
      this.Game.Events.CloseAsDecision(story, decision, false);
    }

    public void HostMinor(Gathering gathering) {
      // Telemetry counts every minor gathering once. It then counts it again either by its
      // occasion context or, when there is none, by whether the hosting house is Archon or Duke.
      this.Game.Telemetry.IncrementCounter("Gatherings", "Minor (Any)");
      if (gathering.Context == null) {
        this.Game.Telemetry.IncrementCounter(
          "Gatherings", $"Minor (No Occasion - {(gathering.HostingHouse.IsArchon() ? "Archon" : "Duke")})");
      } else {
        this.Game.Telemetry.IncrementCounter("Gatherings", $"Minor ({gathering.Context})");
      }

      var story = this.Game.Events.OpenUpdate(
        "Gatherings.MinorGatheringUpdate", ContextWhileOpen.Normal, StoryAbstraction.LeakyDependent);
      story.SetLocation(gathering.HostingHouse.HomeSystem, null);
      story.SetParameter("Occasion", gathering.Occasion);
      // A player host gets the update shown additionally with false; any other host is related at
      // PlayerOnly importance.
      if (gathering.Host.IsPlayerCharacter()) {
        story.AddShownAdditionalToCharacter(gathering.Host, false);
      } else {
        story.AddRelatedCharacter(gathering.Host, MinimumImportance.PlayerOnly);
      }

      // Minor gatherings use ChooseInMinor for invites instead of the Choose call in HostMajor;
      // guests are chosen the same way in both paths.
      this.GatheringsDom.ChooseInvites.ChooseInMinor(gathering);
      this.GatheringsDom.ChooseGuests.Choose(gathering);

      // Preparation always runs. Every later stage and every EarlyDepartures check first tests
      // IsRuined and is skipped while it is set.
      this.GatheringsDom.StoryEvents.Trigger(gathering, GatheringsStoryStages.Preparation);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);
      if (!gathering.IsRuined) this.GatheringsDom.StoryEvents.Trigger(gathering, GatheringsStoryStages.Welcome);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);
      if (!gathering.IsRuined) this.GatheringsDom.StoryEvents.Trigger(gathering, GatheringsStoryStages.Celebration);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);
      if (!gathering.IsRuined) this.GatheringsDom.StoryEvents.Trigger(gathering, GatheringsStoryStages.PreFeast);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);
      if (!gathering.IsRuined) this.GatheringsDom.StoryEvents.Trigger(gathering, GatheringsStoryStages.DuringFeast);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);
      if (!gathering.IsRuined) this.GatheringsDom.StoryEvents.Trigger(gathering, GatheringsStoryStages.PostFeast);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);
      if (!gathering.IsRuined) this.GatheringsDom.StoryEvents.Trigger(gathering, GatheringsStoryStages.Overnight);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);

      // A minor gathering ends by closing this update; no GatheringConclusion step runs for it.
      this.Game.Events.CloseUpdate(story);
    }

    /// <summary>
    /// Call when the host has decided to host a major event, and wants to see what comes of it.
    /// </summary>
    public void HostMajor(Gathering gathering) {
      // Counted the same way as HostMinor, but under Major labels.
      this.Game.Telemetry.IncrementCounter("Gatherings", "Major (Any)");
      if (gathering.Context == null) {
        this.Game.Telemetry.IncrementCounter(
          "Gatherings", $"Major (No Occasion - {(gathering.HostingHouse.IsArchon() ? "Archon" : "Duke")})");
      } else {
        this.Game.Telemetry.IncrementCounter("Gatherings", $"Major ({gathering.Context})");
      }

      // Uses the full invite selection, then chooses guests, before any stage runs.
      this.GatheringsDom.ChooseInvites.Choose(gathering);
      this.GatheringsDom.ChooseGuests.Choose(gathering);

      // This is the same guarded stage chain as HostMinor, except that the martial contest is held
      // between Welcome and Celebration and gets its own EarlyDepartures check.
      this.GatheringsDom.StoryEvents.Trigger(gathering, GatheringsStoryStages.Preparation);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);

      if (!gathering.IsRuined) this.GatheringsDom.StoryEvents.Trigger(gathering, GatheringsStoryStages.Welcome);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);

      if (!gathering.IsRuined) this.GatheringsDom.MartialContest.Hold(gathering);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);

      if (!gathering.IsRuined) this.GatheringsDom.StoryEvents.Trigger(gathering, GatheringsStoryStages.Celebration);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);

      if (!gathering.IsRuined) this.GatheringsDom.StoryEvents.Trigger(gathering, GatheringsStoryStages.PreFeast);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);

      if (!gathering.IsRuined) this.GatheringsDom.StoryEvents.Trigger(gathering, GatheringsStoryStages.DuringFeast);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);

      if (!gathering.IsRuined) this.GatheringsDom.StoryEvents.Trigger(gathering, GatheringsStoryStages.PostFeast);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);

      if (!gathering.IsRuined) this.GatheringsDom.StoryEvents.Trigger(gathering, GatheringsStoryStages.Overnight);
      if (!gathering.IsRuined) this.GatheringsDom.EarlyDepartures.Check(gathering);

      // Runs without a ruin check, so a ruined gathering still gets the ruined conclusion with its
      // emotions and status events.
      this.GatheringsDom.Conclusion.Conclude(gathering);
    }

    /// <summary>
    /// Records the refusal status event and emotion for the host. The story is placed at the host's
    /// current location rather than at the hosting house's home system.
    /// </summary>
    private void RefuseToHostMajorGathering(Gathering gathering) {
      var story = this.Game.Events.OpenUpdate(
        "Gatherings.RefuseToHostUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      story.SetLocation(gathering.Host.Location, null);
      story.AddRelatedCharacter(gathering.Host, MinimumImportance.Highest, "Host");
      story.SetParameter("Occasion", gathering.Occasion);
      this.SocialStatusDom.AddEvent("Gatherings.RefuseToHostStatusEvent", story, gathering.Host);
      this.EmotionDom.AddEventEmotion(story, "Gatherings.RefuseToHostEmotion", gathering.Host);
      this.Game.Events.CloseUpdate(story);
    }
  }
}
