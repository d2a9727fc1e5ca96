/*
 * Reports how many items a linked matcher list holds, as a float usable in story calculations.
 * Each subclass below only fixes the entity type and its readable editor name.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation {
  internal abstract class MatcherCountCalculation<T> : StoryParentCalcNode where T : class {
    /// <summary>
    /// This list link is the only child, and its item count is the whole result. For example, three
    /// matched characters give 3, and no matches give 0.
    /// </summary>
    private ListLink<T> Link;

    public MatcherCountCalculation(string name = null, string helpInfo = null) : base(name, helpInfo) {
      // A help text passed in by the caller is kept; otherwise a generic one is set.
      if (helpInfo == null)
        HelpInfo = "The number of items that are matched by the given matcher";
      AddFixedChild(Link = new ListLink<T>());
    }

    public override float GetValue() {
      return Link.NumItems;
    }
  }

  [UseReadableName("Matcher - Character Count")]
  internal class CharacterCountCalculation : MatcherCountCalculation<Character> {
    public CharacterCountCalculation() : base() { }
  }

  [UseReadableName("Matcher - House Count")]
  internal class HouseCountCalculation : MatcherCountCalculation<House> {
    public HouseCountCalculation() : base() { }
  }

  [UseReadableName("Matcher - Star System Count")]
  internal class StarSystemCountCalculation : MatcherCountCalculation<StarSystem> {
    public StarSystemCountCalculation() : base() { }
  }

  [UseReadableName("Matcher - Faction Count")]
  internal class FactionCountCalculation : MatcherCountCalculation<Faction> {
    public FactionCountCalculation() : base() { }
  }

  [UseReadableName("Matcher - League Count")]
  internal class LeagueCountCalculation : MatcherCountCalculation<Data.Entities.League> {
    public LeagueCountCalculation() : base() { }
  }
}
