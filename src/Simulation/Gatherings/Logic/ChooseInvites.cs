/*
 * Runs a gathering host's invitation decisions, then records any snubs. Choose loops in rounds.
 * Each round opens an event and builds a Decision for the host: a choice to stop, one choice per
 * uninvited house, and, for a player host only, choices that invite whole groups at once. The loop
 * runs until the stop choice sets its flag or the gathering has no uninvited houses left. Weights
 * come from calculation trees built once in the constructor and read per-choice context values
 * such as NumUninvited and TargetCharacter. Afterwards, expected houses still uninvited produce a
 * snub event with emotions, while ChooseInMinor invites expected houses directly with no decision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.MoneyPrudency;
using Telmetra.StarDynasties.Engine.Simulation.Gatherings.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Logic
{
  internal class ChooseInvites
  {
    private readonly Game Game;
    private readonly CoreDom CoreDom;
    private readonly EmotionDom EmotionDom;
    private readonly GatheringsDom GatheringsDom;
    private readonly RelationshipsDom RelationshipsDom;
    private readonly VisibilityDom VisibilityDom;
    private readonly ICalculationNode StopInvitingWeight;
    private readonly ICalculationNode InviteWeight;
    private readonly ICalculationNode InviteExpectantWeight;
    /// <summary>
    /// Constant zero weight given to the group choices, which GetChoice only builds for player
    /// hosts.
    /// </summary>
    private readonly ICalculationNode DummyWeight = (ICalculationNode) new ConstantValue(0.0f);

    public ChooseInvites(Game game)
    {
      this.Game = game;
      this.CoreDom = this.Game.Domains.Get<CoreDom>();
      this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
      this.GatheringsDom = this.Game.Domains.Get<GatheringsDom>();
      this.RelationshipsDom = this.Game.Domains.Get<RelationshipsDom>();
      this.VisibilityDom = this.Game.Domains.Get<VisibilityDom>();
      // Weight of the stop choice: NumUninvited times a sum clamped to 0..1 of 0.05, money
      // prudency against the archon hosting cost, and a political comfort term. Example: with 4
      // uninvited houses and an inner sum of 0.3 the weight is 1.2; if the inner sum reaches 1.4
      // it clamps to 1, giving 4, so more remaining houses raise the pull to stop.
      this.StopInvitingWeight = (ICalculationNode) new Multiply(new ICalculationNode[2]
      {
        (ICalculationNode) new GetValueCalc("Num Uninvited", "NumUninvited"),
        (ICalculationNode) new Clamp(0.0f, 1f, (ICalculationNode) new Sum(new ICalculationNode[3]
        {
          (ICalculationNode) new ConstantValue(0.05f),
          (ICalculationNode) new MoneyPrudency(this.Game, Gathering.AdditionalArchonHostingCost.Money),
          (ICalculationNode) new FactorPoliticalComfortHeuristic(this.Game, (ICalculationNode) new ConstantValue(-0.1f), "Actor", null, -0.2f, 0.2f, 0.6f, 3f, 1f, 0.25f)
        }))
      });
      // Weight for inviting a house that isn't expecting an invite: the square of four
      // LinearMapClamp terms (mutual approval, kinship, importance of being liked by the target,
      // relative domain strength). The last term's output range runs from 2 down to 0. Squaring
      // widens gaps between candidates, e.g. sums of 1 and 2 give weights 1 and 4.
      this.InviteWeight = (ICalculationNode) new Square((ICalculationNode) new Sum(new ICalculationNode[4]
      {
        (ICalculationNode) new LinearMapClamp((ICalculationNode) new AdjSumMutualApprovals(this.Game, "Actor", "TargetCharacter"), -2f, 2f, 0.0f, 1f),
        (ICalculationNode) new LinearMapClamp((ICalculationNode) new AdjKinshipFactor(this.Game, "Actor", "TargetCharacter", false), 0.0f, 0.85f, 0.0f, 0.5f),
        (ICalculationNode) new LinearMapClamp((ICalculationNode) new ImportanceOfBeingLikedBy(this.Game, "TargetCharacter"), 0.0f, 1f, 0.25f, 1f),
        (ICalculationNode) new LinearMapClamp((ICalculationNode) new RelativeDomainStrength(game, "Actor", "TargetCharacter", true, false), 0.0f, 1f, 2f, 0.0f)
      }));
      // Weight for an expecting house: like InviteWeight but with a constant 0.75 in place of the
      // importance-of-being-liked term. Example: terms of 0.5, 0.25 and 0.5 plus 0.75 sum to 2.0,
      // giving 4.0.
      this.InviteExpectantWeight = (ICalculationNode) new Square((ICalculationNode) new Sum(new ICalculationNode[4]
      {
        (ICalculationNode) new ConstantValue(0.75f),
        (ICalculationNode) new LinearMapClamp((ICalculationNode) new AdjSumMutualApprovals(this.Game, "Actor", "TargetCharacter"), -2f, 2f, 0.0f, 1f),
        (ICalculationNode) new LinearMapClamp((ICalculationNode) new AdjKinshipFactor(this.Game, "Actor", "TargetCharacter", false), 0.0f, 0.85f, 0.0f, 0.5f),
        (ICalculationNode) new LinearMapClamp((ICalculationNode) new RelativeDomainStrength(game, "Actor", "TargetCharacter", true, false), 0.0f, 1f, 2f, 0.0f)
      }));
    }

    /// <summary>
    /// Total extra hosting cost of a set of houses; an empty list yields Cost.Free and the order of
    /// summing doesn't change the result.
    /// </summary>
    public Cost GetCostOfInviting(IList<House> houseList)
    {
      Cost totalCost = Cost.Free;
      for (int index = houseList.Count - 1; index >= 0; --index)
        totalCost += this.GetCostOfInviting(houseList[index]);
      return totalCost;
    }

    public void Choose(Gathering gathering)
    {
      // Captured by the stop choice's action, which sets it so the loop test ends the rounds.
      bool chosenNoMoreInvites = false;
      // Shared with every invite action of a round; those actions add accepted houses, and the
      // next round reports and clears them.
      List<House> acceptedInviteList = new List<House>();
      while (gathering.UninvitedHouseList.Count > 0 && !chosenNoMoreInvites)
      {
        // One update per round; CloseAsDecision below closes it together with the Decision.
        EventUpdate eventUpdate = this.Game.Events.OpenUpdate("Gatherings.InviteDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
        eventUpdate.SetLocation(gathering.Host.Location, null);
        eventUpdate.AddRelatedCharacter(gathering.Organizer, "Organizer");
        if (acceptedInviteList.Count > 0)
        {
          eventUpdate.AddDescription("Accepted");
          // ToList copies the heads before the Clear, so the parameter keeps them after the shared
          // list is emptied for this round.
          eventUpdate.SetParameter("AcceptedList", (object) ((IEnumerable<House>) acceptedInviteList).Select<House, Character>((Func<House, Character>) (h => h.GetCurrentHead())).OrderBy<Character, string>((Func<Character, string>) (c => c.LastName)).ToList<Character>());
          acceptedInviteList.Clear();
        }
        if (gathering.AcceptedHouseList.Count > 0)
        {
          eventUpdate.AddDescription("InvitedList");
          eventUpdate.SetParameter("InvitedList", (object) ((IEnumerable<House>) gathering.AcceptedHouseList).Select<House, Character>((Func<House, Character>) (h => h.GetCurrentHead())).OrderBy<Character, string>((Func<Character, string>) (c => c.LastName)));
        }
        Decision decision = new Decision(gathering.Host, null, null);
        DecisionChoice.Config stopConfig = new DecisionChoice.Config();
        stopConfig.WeightCalculation = this.StopInvitingWeight;
        // The count is passed as a float so the GetValueCalc in StopInvitingWeight can read it as
        // NumUninvited.
        stopConfig.ExtendContext = new RefList() { { "NumUninvited", (object) (float) gathering.UninvitedHouseList.Count } };
        decision.AddChoice(new DecisionChoice(this.Game, "Gatherings.NoMoreInvitesChoice", (Action) (() => chosenNoMoreInvites = true), stopConfig));
        if (gathering.Host.IsPlayerCharacter())
        {
          // Group choices need more than one house. A subgroup is offered only when it has fewer
          // houses than its parent list, so it never repeats the broader choice with the same
          // count.
          if (gathering.UninvitedHouseList.Count > 1)
            decision.AddChoice(this.GetChoice(gathering, "Gatherings.InviteEveryoneChoice", gathering.UninvitedHouseList, acceptedInviteList));
          if (gathering.UninvitedExpectingHouseList.Count > 1 && gathering.UninvitedHouseList.Count > gathering.UninvitedExpectingHouseList.Count)
            decision.AddChoice(this.GetChoice(gathering, "Gatherings.InviteEveryoneExpectingChoice", gathering.UninvitedExpectingHouseList, acceptedInviteList));
          if (gathering.UninvitedVassalList.Count > 1 && gathering.UninvitedHouseList.Count > gathering.UninvitedVassalList.Count)
            decision.AddChoice(this.GetChoice(gathering, "Gatherings.InviteVassalsChoice", gathering.UninvitedVassalList, acceptedInviteList));
          if (gathering.UninvitedExpectingVassalList.Count > 1 && gathering.UninvitedVassalList.Count > gathering.UninvitedExpectingVassalList.Count)
            decision.AddChoice(this.GetChoice(gathering, "Gatherings.InvitedVassalsExpectingChoice", gathering.UninvitedExpectingVassalList, acceptedInviteList));
        }
        // Per-house choices come in a fixed order: expecting vassals, then expecting houses not
        // already in the expecting-vassal list, then vassals not in the expecting list, then the
        // remaining houses that are neither vassals nor expecting. The Contains checks keep a
        // house that sits in two lists from getting a second choice.
        for (int index = 0; index < gathering.UninvitedExpectingVassalList.Count; ++index)
          decision.AddChoice(this.GetChoice(gathering, gathering.UninvitedExpectingVassalList[index], true, acceptedInviteList));
        for (int index = 0; index < gathering.UninvitedExpectingHouseList.Count; ++index)
        {
          if (!gathering.UninvitedExpectingVassalList.Contains(gathering.UninvitedExpectingHouseList[index]))
            decision.AddChoice(this.GetChoice(gathering, gathering.UninvitedExpectingHouseList[index], true, acceptedInviteList));
        }
        for (int index = 0; index < gathering.UninvitedVassalList.Count; ++index)
        {
          if (!gathering.UninvitedExpectingHouseList.Contains(gathering.UninvitedVassalList[index]))
            decision.AddChoice(this.GetChoice(gathering, gathering.UninvitedVassalList[index], false, acceptedInviteList));
        }
        for (int index = 0; index < gathering.UninvitedHouseList.Count; ++index)
        {
          if (!gathering.UninvitedVassalList.Contains(gathering.UninvitedHouseList[index]) && !gathering.UninvitedExpectingHouseList.Contains(gathering.UninvitedHouseList[index]))
            decision.AddChoice(this.GetChoice(gathering, gathering.UninvitedHouseList[index], false, acceptedInviteList));
        }
        // After this, the loop test reads the stop flag and the uninvited list, which the chosen
        // choice's action may have changed.
        this.Game.Events.CloseAsDecision(eventUpdate, decision, false);
      }
      // Runs once after the last round, over expected houses still uninvited at that point.
      this.HandleSnubbedRulers(gathering);
    }

    /// <summary>
    /// Invites and accepts every expected house whose head the host's approval exceeds -0.5, with
    /// no decision and no SendInvite check. Example: approval -0.4 is invited, -0.5 is not.
    /// </summary>
    public void ChooseInMinor(Gathering gathering)
    {
      using (PooledList<House>.Get(gathering.ExpectedHouseList.Count))
      {
        for (int index = 0; index < gathering.ExpectedHouseList.Count; ++index)
        {
          if ((double) this.RelationshipsDom.GetApprovalTowards(gathering.Host, gathering.ExpectedHouseList[index].GetCurrentHead()) > -0.5)
          {
            gathering.Invite(gathering.ExpectedHouseList[index]);
            this.VisibilityDom.EnsureAwarenessOf(gathering.ExpectedHouseList[index].GetCurrentHead(), gathering.HonoredCharacterList);
            gathering.Accept(gathering.ExpectedHouseList[index]);
          }
        }
      }
    }

    /// <summary>
    /// Builds a choice that invites a whole list of houses. Its cost is the list's summed hosting
    /// cost and its weight is the zero DummyWeight. The action captures the list itself, so it
    /// invites whatever the list holds when the choice is taken.
    /// </summary>
    private DecisionChoice GetChoice(
      Gathering gathering,
      string choiceKey,
      IList<House> houseList,
      List<House> acceptedInviteList)
    {
      Dictionary<string, object> dictionary = null;
      // For a player host, InviteeList joins visible heads sorted by last name and then a "the
      // ruler of" phrase for each hidden head's home system, separated by commas with "and" before
      // the last.
      if (gathering.Host.IsPlayerCharacter())
      {
        LazyText coordinateStructure = LazyText.Get((string) null);
        List<object> objectList = new List<object>();
        foreach (Character invitee in (IEnumerable<Character>) ((IEnumerable<Character>) ((IEnumerable<House>) houseList).Select<House, Character>((Func<House, Character>) (h => h.GetCurrentHead()))).Where<Character>((Func<Character, bool>) (c => c.IsVisible())).OrderBy<Character, string>((Func<Character, string>) (c => c.LastName)))
          objectList.Add((object) invitee);
        foreach (StarSystem starSystem in (IEnumerable<StarSystem>) ((IEnumerable<Character>) ((IEnumerable<House>) houseList).Select<House, Character>((Func<House, Character>) (h => h.GetCurrentHead()))).Where<Character>((Func<Character, bool>) (c => !c.IsVisible())).Select<Character, StarSystem>((Func<Character, StarSystem>) (c => c.GetHomeSystem())))
          objectList.Add((object) LazyText.Get("the ruler of ", (object) starSystem, (object) null));
        LazyTextPunctuationExtensions.AppendCoordinateStructure<object>(coordinateStructure, (IList<object>) objectList, "and", ",");
        dictionary = new Dictionary<string, object>() { { "InviteeList", (object) coordinateStructure } };
      }
      DecisionChoice.Config config = new DecisionChoice.Config();
      config.Cost = this.GetCostOfInviting(houseList);
      config.ParameterDictionary = dictionary;
      config.WeightCalculation = this.DummyWeight;
      return new DecisionChoice(this.Game, choiceKey, (Action) (() => this.Invite(gathering, houseList, acceptedInviteList)), config);
    }

    /// <summary>
    /// Builds the choice for one house. The head becomes TargetCharacter in the context, which the
    /// weight trees read, and isExpecting selects both the weight tree and the choice key.
    /// </summary>
    private DecisionChoice GetChoice(
      Gathering gathering,
      House house,
      bool isExpecting,
      List<House> acceptedInviteList)
    {
      Dictionary<string, object> dictionary = null;
      // Hidden heads are named by their house's home system rather than the character.
      if (gathering.Host.IsPlayerCharacter())
        dictionary = !house.GetCurrentHead().IsVisible() ? new Dictionary<string, object>() { { "Invitee", (object) LazyText.Get("the ruler of ", (object) house.HomeSystem, (object) null) } } : new Dictionary<string, object>() { { "Invitee", (object) house.GetCurrentHead() } };
      DecisionChoice.Config config = new DecisionChoice.Config();
      config.Cost = this.GetCostOfInviting(house);
      config.ParameterDictionary = dictionary;
      config.RelatedCharacter = house.GetCurrentHead();
      config.WeightCalculation = isExpecting ? this.InviteExpectantWeight : this.InviteWeight;
      config.ExtendContext = new RefList() { { "TargetCharacter", (object) house.GetCurrentHead() } };
      return new DecisionChoice(this.Game, isExpecting ? "Gatherings.InviteExpectingHouseChoice" : "Gatherings.InviteHouseChoice", (Action) (() => this.Invite(gathering, house, (IList<House>) acceptedInviteList)), config);
    }

    /// <summary>
    /// Invites each listed house and makes its head aware of the honored characters. If SendInvite
    /// reports acceptance, the house is accepted, the host becomes aware of its head, and it is
    /// added to the round's accepted list.
    /// </summary>
    private void Invite(Gathering gathering, IList<House> houseList, List<House> acceptedInviteList)
    {
      // Walking from the end keeps the remaining indices valid if gathering.Invite removes the
      // house from houseList, which Choose can pass as one of the gathering's own uninvited lists.
      for (int index = houseList.Count - 1; index >= 0; --index)
      {
        House house = houseList[index];
        gathering.Invite(house);
        this.VisibilityDom.EnsureAwarenessOf(house.GetCurrentHead(), gathering.HonoredCharacterList);
        if (this.GatheringsDom.SendInvite.Invite(gathering, house))
        {
          gathering.Accept(house);
          this.VisibilityDom.EnsureAwarenessOf(gathering.Host, house.GetCurrentHead());
          acceptedInviteList.Add(house);
        }
      }
      // Once no house is uninvited, Choose's loop ends without another round to report
      // acceptedInviteList, so this action reports the acceptances itself. Because the list is
      // cleared each round, it holds only houses accepted in this round.
      if (gathering.UninvitedHouseList.Count != 0)
        return;
      EventUpdate eventUpdate = this.Game.Events.OpenUpdate("Gatherings.AcceptedMassInviteUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      eventUpdate.SetLocation(gathering.HostingHouse.HomeSystem, null);
      eventUpdate.AddRelatedCharacter(gathering.Host, MinimumImportance.PlayerOnly, "Host");
      PersistableList<Character> acceptedHeads = new PersistableList<Character>((IEnumerable<Character>) ((IEnumerable<Character>) ((IEnumerable<House>) acceptedInviteList).Select<House, Character>((Func<House, Character>) (h => h.GetCurrentHead()))).OrderBy<Character, string>((Func<Character, string>) (c => c.LastName)));
      eventUpdate.SetParameter("AcceptedList", (object) acceptedHeads);
      eventUpdate.SetParameter("Occasion", (object) gathering.Occasion);
      this.Game.Events.CloseUpdate(eventUpdate);
    }

    /// <summary>
    /// Single-house form of the group Invite, with the same steps: invite, make the head aware,
    /// check SendInvite, accept and record.
    /// </summary>
    private void Invite(Gathering gathering, House house, IList<House> acceptedInviteList)
    {
      gathering.Invite(house);
      this.VisibilityDom.EnsureAwarenessOf(house.GetCurrentHead(), gathering.HonoredCharacterList);
      if (this.GatheringsDom.SendInvite.Invite(gathering, house))
      {
        gathering.Accept(house);
        this.VisibilityDom.EnsureAwarenessOf(gathering.Host, house.GetCurrentHead());
        acceptedInviteList.Add(house);
      }
      // As in the group version, a report is raised here only when this invite leaves no houses
      // uninvited, since Choose runs no further round; it names this house's ruler and the host.
      if (gathering.UninvitedHouseList.Count != 0)
        return;
      Character currentHead = house.GetCurrentHead();
      EventUpdate eventUpdate = this.Game.Events.OpenUpdate("Gatherings.AcceptedInviteUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
      eventUpdate.SetLocation(gathering.HostingHouse.HomeSystem, null);
      eventUpdate.AddRelatedCharacter(currentHead, MinimumImportance.PlayerOnly, "Ruler");
      eventUpdate.AddRelatedCharacter(gathering.Host, MinimumImportance.PlayerOnly, "Host");
      eventUpdate.SetParameter("Occasion", (object) gathering.Occasion);
      this.Game.Events.CloseUpdate(eventUpdate);
    }

    /// <summary>
    /// Extra hosting cost by house type: ruling, leading and archon houses each have their own cost
    /// and every other type is free.
    /// </summary>
    private Cost GetCostOfInviting(House house)
    {
      HouseType houseType = house.GetHouseType();
      if (houseType == HouseType.Ruling)
        return Gathering.AdditionalRulerHostingCost;
      if (houseType == HouseType.Leading)
        return Gathering.AdditionalLeaderHostingCost;
      return houseType == HouseType.Archon ? Gathering.AdditionalArchonHostingCost : Cost.Free;
    }

    private void HandleSnubbedRulers(Gathering gathering)
    {
      // Houses that expected an invite and never got one count as snubbed; with none there is no
      // event.
      if (gathering.UninvitedExpectingHouseList.Count <= 0)
        return;
      EventUpdate eventUpdate;
      // The event depends on the count: one snubbed ruler gets the Single update as a named
      // related character; two or three get the Some update, each head also related; four or more
      // get the Many update with the list only.
      if (gathering.UninvitedExpectingHouseList.Count == 1)
      {
        eventUpdate = this.Game.Events.OpenUpdate("Gatherings.HostSnubbedUpdate.Single", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
        eventUpdate.AddRelatedCharacter(gathering.UninvitedExpectingHouseList[0].GetCurrentHead(), MinimumImportance.Highest, "Uninvited");
      }
      else if (gathering.UninvitedExpectingHouseList.Count <= 3)
      {
        eventUpdate = this.Game.Events.OpenUpdate("Gatherings.HostSnubbedUpdate.Some", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
        PersistableList<Character> snubbedHeads = new PersistableList<Character>();
        for (int index = 0; index < gathering.UninvitedExpectingHouseList.Count; ++index)
        {
          snubbedHeads.Add(gathering.UninvitedExpectingHouseList[index].GetCurrentHead());
          eventUpdate.AddRelatedCharacter(snubbedHeads[index], MinimumImportance.Highest, null);
        }
        eventUpdate.SetParameter("UninvitedList", (object) snubbedHeads);
      }
      else
      {
        eventUpdate = this.Game.Events.OpenUpdate("Gatherings.HostSnubbedUpdate.Many", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
        PersistableList<Character> snubbedHeads = new PersistableList<Character>();
        for (int index = 0; index < gathering.UninvitedExpectingHouseList.Count; ++index)
          snubbedHeads.Add(gathering.UninvitedExpectingHouseList[index].GetCurrentHead());
        eventUpdate.SetParameter("UninvitedList", (object) snubbedHeads);
      }
      eventUpdate.SetLocation(gathering.HostingHouse.HomeSystem, null);
      eventUpdate.AddRelatedCharacter(gathering.Host, MinimumImportance.Highest, "Host");
      eventUpdate.SetParameter("Occasion", (object) gathering.Occasion);
      // Every snubbed head gets the snub emotion with the host solely responsible at factor 1,
      // whichever update variant was opened.
      for (int index = 0; index < gathering.UninvitedExpectingHouseList.Count; ++index)
      {
        Character currentHead = gathering.UninvitedExpectingHouseList[index].GetCurrentHead();
        this.EmotionDom.AddEventEmotion(eventUpdate, "Gatherings.RulerSnubbedEmotion", currentHead, ResponsibleParty.Solely(gathering.Host, 1f), 1f);
      }
      this.Game.Events.CloseUpdate(eventUpdate);
    }
  }
}
