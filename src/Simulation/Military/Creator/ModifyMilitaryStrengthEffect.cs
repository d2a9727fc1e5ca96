/*
 * Story effect that adds a fixed amount to the military strength of every house in a linked list.
 * It resolves the houses into a reusable buffer, writes back each house's adjusted strength
 * through the cached MilitaryDom, and then clears the buffer.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
  class ModifyMilitaryStrengthEffect : StoryNodeEffect
  {
    StoryNumberNode Amount;
    /// <summary>
    /// Reusable buffer that Do fills from the link and empties after each run.
    /// </summary>
    private List<House> HouseList = new List<House>();
    private ListLink<House> HouseListLink;
    private MilitaryDom MilitaryDom;

    public ModifyMilitaryStrengthEffect()
      : base(null, null)
    {
      this.Ordering = StoryNodeEffectOrdering.Earlier;

      this.AddFixedChild(this.HouseListLink = new ListLink<House>("House(s)"));
      // Amount defaults to 0, and the number node bounds it to the range -100 to 100.
      this.AddFixedChild(this.Amount = new StoryNumberNode("Amount", 0, -100, 100));
    }

    protected override void OnRefsUpdated()
    {
      if (this.Game == null)
      {
        this.MilitaryDom = null;
        return;
      }
      this.MilitaryDom = this.Game.Domains.Get<MilitaryDom>();
    }

    public override void Do(EventUpdate update, Decision decision)
    {
      this.HouseListLink.Get(this.HouseList);
      for (var index = 0; index < this.HouseList.Count; index++)
      {
        // For each listed house, the current strength plus a FleetStrength built from Amount is
        // converted with ToReal and written back; with an Amount of -15, each house gets a
        // FleetStrength of -15 added.
        this.MilitaryDom.SetStrength(this.HouseList[index],
                                     (this.MilitaryDom.GetStrength(this.HouseList[index]) + new FleetStrength(this.Amount.GetValue()))
                                       .ToReal());
      }
      // Clearing keeps the field from holding houses between events.
      this.HouseList.Clear();
    }

    public override string GetDescriptionScript()
    {
      // Only positive amounts get an explicit "+": 25 renders as "+25", -25 keeps its own sign, 0
      // shows as "0", and "n0" drops decimals.
      if (this.HouseListLink.HasValue)
        return "<cv>" + (this.Amount.GetValue() > 0 ? "+" : "") + this.Amount.GetValue().ToString("n0") +
               "</cv> to military strength of " + this.HouseListLink.GetDescriptionScript();
      return null;
    }
  }
}
