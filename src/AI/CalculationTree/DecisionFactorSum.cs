using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Sum of decision factors, each but the first under a reason text key, floored at 0 as it is
	/// a choice's weight. Each evaluation keeps the key of the keyed factor that scored lowest, to
	/// explain a refusal.
	/// </summary>
	class DecisionFactorSum : CalculationNode {
		/// <summary>
		/// Parallel to ChildList; null for a factor without a key.
		/// </summary>
		readonly List<string> ReasonKeyList = new List<string>();
		string LastLowestKey;

		public DecisionFactorSum() : base() { }

		/// <summary>
		/// Copies the other sum's factor list, sharing its nodes, so factors added to the copy do
		/// not change the other.
		/// </summary>
		public DecisionFactorSum(DecisionFactorSum other) : base(other.Game) {
			AddFactors(other);
		}

		/// <summary>
		/// The first factor has no key; each following factor comes after its key.
		/// </summary>
		public DecisionFactorSum(Game game, ICalculationNode firstFactor, params object[] reasonKeyAndFactorList) : base(game) {
			AddFactor(null, firstFactor);
			for(int i = 0; i + 1 < reasonKeyAndFactorList.Length; i += 2) {
				AddFactor((string)reasonKeyAndFactorList[i], (ICalculationNode)reasonKeyAndFactorList[i + 1]);
			}
		}

		public void AddFactor(string reasonKey, ICalculationNode factor) {
			ReasonKeyList.Add(reasonKey);
			ChildList.Add(factor);
		}

		public void AddFactors(DecisionFactorSum other) {
			for(int i = 0; i < other.ChildList.Count; i++) {
				AddFactor(other.ReasonKeyList[i], other.ChildList[i]);
			}
		}

		/// <summary>
		/// Key of the lowest keyed factor in the most recent evaluation; null before any.
		/// </summary>
		public string GetKeyOfLastLowestFactor() {
			return LastLowestKey;
		}

		public override float GetValue(Dictionary<string, object> context) {
			float sum = 0;
			float lowest = float.MaxValue;
			string lowestKey = null;
			for(int i = 0; i < ChildList.Count; i++) {
				float value = ChildList[i].GetValue(context);
				sum += value;
				if(ReasonKeyList[i] != null && value < lowest) {
					lowest = value;
					lowestKey = ReasonKeyList[i];
				}
			}
			LastLowestKey = lowestKey;
			return sum > 0 ? sum : 0;
		}
	}
}
