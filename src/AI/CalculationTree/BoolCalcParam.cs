namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Tunable flag, stored as 1 for true and 0 for false.
	/// </summary>
	class BoolCalcParam : CalcParam {
		public BoolCalcParam(string name, bool value) : base(name) {
			Value = value ? 1 : 0;
		}

		public bool ValueAsBool { get { return Value != 0; } }
	}
}
