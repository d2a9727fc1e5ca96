/*
 * Numeric story property that gives a house's current military strength as the Total of
 * MilitaryDom.GetStrength. The domain is cached whenever references update and read by GetValue.
 */
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
  class MilitarySizeProperty : NumericProperty<House>
  {
    private MilitaryDom MilitaryDom;

    public MilitarySizeProperty()
      : base(0, 100)
    {
    }

    /// <summary>
    /// Clears the cache when there is no Game, so no domain from an earlier game is kept.
    /// </summary>
    protected override void OnRefsUpdated()
    {
      if (this.Game == null)
      {
        this.MilitaryDom = null;
        return;
      }
      this.MilitaryDom = this.Game.Domains.Get<MilitaryDom>();
    }

    public override float GetValue(House house)
    {
      // A null house yields 0 without touching the domain.
      if (house == null) return 0;
      // The value is read live on every call, so effects that change strength, such as
      // ModifyMilitaryStrengthEffect, show up at once.
      return this.MilitaryDom.GetStrength(house).Total;
    }

    public override string GetDescriptionScript()
    {
      return "base military size";
    }
  }
}
