/*
 * Base for effects tied to one vessel type but carrying no value. It adds a text element for that
 * type to whatever the base class fills in. Bomber and Interceptor get their own elements, and
 * every other value maps to the frigate element.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class TacticEffectWithType : TacticEffect
	{
		public readonly Vessel VesselType;

		public TacticEffectWithType(Game game, string name, Tactic tactic, TacticEffectType effectType, Vessel vesselType)
			: base(game, name, tactic, effectType)
		{
			this.VesselType = vesselType;
		}

		protected override void PopulateForText(Dictionary<string, object> textDictionary)
		{
			base.PopulateForText(textDictionary);
			if (VesselType == Vessel.Bomber)
			{
				textDictionary["VesselType"] = MilitaryDom.BomberElement;
			}
			else if (VesselType == Vessel.Interceptor)
			{
				textDictionary["VesselType"] = MilitaryDom.InterceptorElement;
			}
			else
			{
				// Any type other than Bomber or Interceptor, including an undefined enum value, is
				// shown as a frigate.
				textDictionary["VesselType"] = MilitaryDom.FrigateElement;
			}
		}
	}
}
