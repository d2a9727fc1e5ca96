/*
 * Pooled event payload published by SocialDebt when a reduction changes its strength without
 * removing it. PreviousStrength holds the value before the change, for example -5 while
 * Debt.Strength now reads -3.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality {
	/// <summary>
	/// occurs when the social debt is modified, e.g. by generosity
	/// </summary>
	internal class SocialDebtModifiedEventArgs : DisposablePooledObject {
		public static SocialDebtModifiedEventArgs Get(SocialDebt debt, int previousStrength) {
			var result = Get<SocialDebtModifiedEventArgs>(() => new SocialDebtModifiedEventArgs(), 128);
			result.Debt = debt;
			result.PreviousStrength = previousStrength;
			return result;
		}

		protected SocialDebtModifiedEventArgs() { }

		public SocialDebt Debt { get; private set; }
		public int PreviousStrength { get; private set; }

		protected override void OnRelease() {
			// Only the reference is cleared; PreviousStrength is overwritten on the next Get.
			this.Debt = null;
		}
	}
}
