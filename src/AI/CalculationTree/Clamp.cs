/*
 * Limits a child node's value by two tunable bounds.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Child's value kept between Min and Max.
	/// </summary>
	class Clamp : CalculationNode {
		readonly CalcParam Min = new CalcParam("Min");
		readonly CalcParam Max = new CalcParam("Max");

		/// <summary>
		/// The constructor's assignments become each bound's InitialValue.
		/// </summary>
		public Clamp(float min, float max, ICalculationNode baseCalculation) : base(baseCalculation) {
			Min.Value = min;
			Max.Value = max;
			AddParams(Min, Max);
		}

		/// <summary>
		/// Bounds are read on every call, so tuning them later changes the result.
		/// </summary>
		public override float GetValue(Dictionary<string, object> context) {
			return ExtraMath.Clamp(BaseCalculation.GetValue(context), Min.Value, Max.Value);
		}
	}
}
