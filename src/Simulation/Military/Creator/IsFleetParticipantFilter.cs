/*
 * Story filter that passes a house only when that house is a participant of the fleet chosen
 * through the filter's other link.
 */
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
  class IsFleetParticipantFilter : FilterOnRelationship<House, Fleet>
  {
    public IsFleetParticipantFilter()
      : base(null)
    {
      this.HelpInfo = "A house participates in a fleet if its military is present";
    }

    public override bool PassesFilter(House house)
    {
      var fleet = this.OtherLink.Get();
      // A missing fleet makes the filter fail rather than pass.
      return fleet != null && fleet.IsParticipant(house);
    }

    public override string GetDescriptionScript()
    {
      // Returns null until the fleet link is set; otherwise the text names the fleet's Location.
      if (this.OtherLink.HasValue)
        return "participating in the battle at " + this.OtherLink.Get().Location;
      return null;
    }
  }
}
