/*
 * Base for effects carrying one number, read as a percentage. It exposes the number as a fraction
 * and adds it to the effect's text.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class TacticEffectWithValue : TacticEffect
	{
		protected readonly float Value;

		/// <summary>
		/// Example: Value 25 gives 0.25, and -10 gives -0.1.
		/// </summary>
		public float PercentToFraction
		{
			get
			{
				return this.Value / 100;
			}
		}

		public TacticEffectWithValue(Game game, string name, Tactic tactic, TacticEffectType effectType, float value)
			: base(game, name, tactic, effectType)
		{
			this.Value = value;
		}

		protected override void PopulateForText(Dictionary<string, object> textDictionary)
		{
			base.PopulateForText(textDictionary);
			// The text gets the raw percentage, not the fraction.
			textDictionary["Value"] = this.Value;
		}
	}
}
