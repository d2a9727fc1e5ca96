/*
 * Chooses between two configured numbers depending on whether a linked matcher list has matched
 * anything. This lets a story weight something by the presence of a match. The abstract base does
 * all the work, and each subclass only binds an entity type and its readable editor name.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Entities = Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation {
  internal abstract class MatcherEmptyFilterCalculation<T> : StoryParentCalcNode where T : class {
    private ListLink<T> Link;
    private StoryNumberPairNode ReturnedValues;

    public MatcherEmptyFilterCalculation(string name = null, string helpInfo = null) : base(name, helpInfo) {
      if (helpInfo == null)
        HelpInfo = "Returns a value based on whether the given matcher has matched any values";
      AddFixedChild(Link = new ListLink<T>(typeof(T).Name));
      // GetValue reads the pair's first value for the matched case and its second value for the
      // empty case.
      AddFixedChild(ReturnedValues = new StoryNumberPairNode("Value", "If Matched", "If Empty", 1f));
    }

    public override float GetValue() {
      // HasValue alone decides the branch, so a matcher with no results returns the "If Empty"
      // value.
      if (Link.HasValue)
        return ReturnedValues.GetValueX();
      return ReturnedValues.GetValueY();
    }
  }

  [UseReadableName("Matcher - Value If Empty (Characters)")]
  internal class CharacterMatcherEmptyCalculation : MatcherEmptyFilterCalculation<Character> {
    public CharacterMatcherEmptyCalculation() : base() { }
  }

  [UseReadableName("Matcher - Value If Empty (House)")]
  internal class HouseMatcherEmptyCalculation : MatcherEmptyFilterCalculation<House> {
    public HouseMatcherEmptyCalculation() : base() { }
  }

  [UseReadableName("Matcher - Value If Empty (Star System)")]
  internal class StarSystemMatcherEmptyCalculation : MatcherEmptyFilterCalculation<StarSystem> {
    public StarSystemMatcherEmptyCalculation() : base() { }
  }

  [UseReadableName("Matcher - Value If Empty (Faction)")]
  internal class FactionMatcherEmptyCalculation : MatcherEmptyFilterCalculation<Faction> {
    public FactionMatcherEmptyCalculation() : base() { }
  }

  [UseReadableName("Matcher - Value If Empty (League)")]
  internal class LeagueMatcherEmptyCalculation : MatcherEmptyFilterCalculation<Entities.League> {
    public LeagueMatcherEmptyCalculation() : base() { }
  }

  /// <summary>
  /// Assignment comes from the task assignment namespace rather than the story context types, which
  /// is why that namespace is imported.
  /// </summary>
  [UseReadableName("Matcher - Value If Empty (Assignment)")]
  internal class AssignmentMatcherEmptyCalculation : MatcherEmptyFilterCalculation<Assignment> {
    public AssignmentMatcherEmptyCalculation() : base() { }
  }
}
