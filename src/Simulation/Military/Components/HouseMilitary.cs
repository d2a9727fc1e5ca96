/*
 * Holds a house's persisted fleet strength and reports how much it will grow next tick.
 * SetStrength rejects any value that is not real, records a change event only when the rounded
 * difference is non-zero, and then stores the new value. GetIncreaseNextTick asks the home
 * system's star military component only for a ruling house that has a home system, and returns
 * zero otherwise.
 */
using System;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Traits;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Components;

[AttachOnCreate(typeof(House))]
class HouseMilitary : HouseComponent, IPersistable
{
  [PersistableProperty]
  public FleetStrength Strength { get; private set; }

  #region Runtime

  public void SetStrength(FleetStrength strength)
  {
    if (!strength.IsReal)
      throw new ArgumentException("Cannot set the strength of " + House?.ToString() + " to " + strength + " (currently " + Strength + ")");

    var delta = strength - Strength;
    // A change that rounds to zero still updates the value but adds no change record.
    if(delta.Rounded() != FleetStrength.Zero)
      Game.Events.AddChangeRecord("Military.ModifyHouseStrengthRevisedRecord", delta.AsNonDefaultText(signed: true), House);
    Strength = strength;
  }

  public FleetStrength GetIncreaseNextTick()
  {
    return House.HomeSystem != null && House.IsRuling() ? House.HomeSystem.Get<StarMilitary>().CalculatePreTickChange() : FleetStrength.Zero;
  }

  #endregion
}
