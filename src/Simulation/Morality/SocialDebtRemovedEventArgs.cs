/*
 * Pooled event payload for a debt removed from a character's debts. OnRelease clears both
 * references before the instance goes back to the pool.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality {
	internal class SocialDebtRemovedEventArgs : DisposablePooledObject {
		public static SocialDebtRemovedEventArgs Get(Character character, SocialDebt debt) {
			var result = Get<SocialDebtRemovedEventArgs>(() => new SocialDebtRemovedEventArgs(), 128);
			result.Character = character;
			result.Debt = debt;
			return result;
		}

		private SocialDebtRemovedEventArgs() { }

		public Character Character { get; private set; }
		public SocialDebt Debt { get; private set; }

		protected override void OnRelease() {
			this.Character = null;
			this.Debt = null;
		}
	}
}
