/*
 * Story effect that removes a house from a fleet. When its "Is Crime" option is checked, which is
 * the default, it also triggers the abandon-fleet crime against the house's commander. The fleet
 * and the house come from child links, and the MilitaryDom used for the crime is cached whenever
 * references update.
 */
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
  class DoRemoveFromFleetEffect : StoryNodeEffect
  {
    Link<Fleet> FleetLink;
    Link<House> HouseLink;
    StoryBoolNode IsImmoralAct;
    private MilitaryDom MilitaryDom;

    public DoRemoveFromFleetEffect()
      : base(null, null)
    {
      this.HelpInfo = "Removes a house from a fleet.  Optionally a criminal act by the house commander.";

      this.AddFixedChild(this.FleetLink = new Link<Fleet>("Fleet"));
      this.AddFixedChild(this.HouseLink = new Link<House>("House"));
      this.AddFixedChild(this.IsImmoralAct = new StoryBoolNode("Is Crime", true));
    }

    protected override void OnRefsUpdated()
    {
      base.OnRefsUpdated();
      // Null when there is no Game; Do reads this cache whenever the crime option is set.
      this.MilitaryDom = this.Game == null ? null : this.Game.Domains.Get<MilitaryDom>();
    }

    public override void Do(EventUpdate update, Decision decision)
    {
      var fleet = this.FleetLink.Get();
      if (fleet == null)
        return;
      var house = this.HouseLink.Get();
      if (house == null)
        return;
      // Read before RemoveParticipant, because removing the house could change what GetCommander
      // returns for it afterwards.
      var commander = fleet.GetCommander(house);
      // The crime fires only when RemoveParticipant reports a removal, so naming a house that is
      // not in the fleet has no consequence.
      if (fleet.RemoveParticipant(house))
      {
        if (this.IsImmoralAct.IsChecked)
        {
          // Passes the removed house's commander and the fleet's overall commander, which is read
          // after the removal.
          this.MilitaryDom.AbandonFleetCrime.TriggerMoralActs(update, commander, fleet.Commander);
        }
      }
    }

    public override string GetDescriptionScript()
    {
      // Returns null until both the fleet and the house links are set.
      if (this.FleetLink.HasValue && this.HouseLink.HasValue)
        return this.HouseLink.GetDescriptionScript() + " leaves " + this.FleetLink.GetDescriptionScript();

      return null;
    }
  }
}
