namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Named tunable value of a calculation node. The first value assigned is kept as InitialValue,
	/// so later tuning can be reported.
	/// </summary>
	class CalcParam : ICalculationParam {
		float CurrentValue;
		bool IsSet;

		public CalcParam(string name) {
			Name = name;
		}

		public string Name { get; }

		public float InitialValue { get; private set; }

		public float Value {
			get { return CurrentValue; }
			set {
				if(!IsSet) {
					InitialValue = value;
					IsSet = true;
				}
				CurrentValue = value;
			}
		}
	}
}
