/*
 * Base for effects that carry both a percentage and a vessel type. The value reaches the text
 * through its base, and this class adds the vessel element. Types other than Bomber and
 * Interceptor fall back to the frigate element.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class TacticEffectWithValueAndType : TacticEffectWithValue
	{
		public readonly Vessel VesselType;

		public TacticEffectWithValueAndType(Game game, string name, Tactic tactic, TacticEffectType effectType, float value, Vessel vesselType)
			: base(game, name, tactic, effectType, value)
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
				// Any other type, including an undefined value such as one parsed from a numeric
				// string, is shown as a frigate.
				textDictionary["VesselType"] = MilitaryDom.FrigateElement;
			}
		}
	}
}
