/*
 * Builds the military map mode's per-system text. For a system with a ruling house, it looks up
 * that house's current and maximum strength in MilitaryDom and formats them; for any other system
 * it returns empty text.
 */
using System;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Military
{
	class FleetStrengthMapMode : DefaultMapMode
	{
		private MilitaryDom MilitaryDom;

		public FleetStrengthMapMode(Game game)
			: base(game, new SimpleImageRef("icon_military"), LazyText.Get("Military Strength" + Environment.NewLine + Environment.NewLine + "Shows the military strength of each system. Fleet values are rounded to the nearest number."
				+ Environment.NewLine + Environment.NewLine + "Note: The effective military strength of its ruler or leader depends on how far they have to travel, the commander used, and the vassals they can call to arms. Click on an individual system to see an estimate of this projected power for nearby rulers and leaders."), true, 
			true, false)
		{
			// Looked up once here and reused for every system queried.
			this.MilitaryDom = this.Game.Domains.Get<MilitaryDom>();
		}

		public override LazyText GetText(StarSystem starSystem, Entity focus)
		{
			if (starSystem.RulingHouse != null)
			{
				FleetStrength fleetStrength = this.MilitaryDom.GetStrength(starSystem.RulingHouse);
				FleetStrength fleetMaxStrength = this.MilitaryDom.GetMaxStrength(starSystem.RulingHouse);

				LazyText text = LazyText.Get();
				text.AppendIcon("icon_military");
				// The n0 format rounds to a whole number, so 1234.6 shows as 1,235 in an English
				// culture.
				text.Append(" ", fleetStrength.Total.ToString("n0"));
				text.AppendInColor(ColorLibrary.TextDarker, " / ", fleetMaxStrength.Total.ToString("n0"));
				text.Append(Environment.NewLine);
				// Only the current strength is broken down by class, each value in its class
				// color.
				text.AppendInColor(FleetStrength.BomberColor, fleetStrength.Bomber.ToString("n0")).Append(FleetStrength.BomberElement, " ");
				text.AppendInColor(FleetStrength.InterceptorColor, fleetStrength.Interceptor.ToString("n0")).Append(FleetStrength.InterceptorElement, " ");
				text.AppendInColor(FleetStrength.FrigateColor, fleetStrength.Frigate.ToString("n0")).Append(FleetStrength.FrigateElement, " ");
				return text;
			}
			return LazyText.Empty;
		}
	}
}
