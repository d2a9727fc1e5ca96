/*
 * Pooled event payload for a debt added to a character's debts. Get fills an instance from the
 * pool, and OnRelease clears both references so a pooled instance keeps no character or debt.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality {
	internal class SocialDebtAddedEventArgs : DisposablePooledObject {
		public static SocialDebtAddedEventArgs Get(Character character, SocialDebt debt) {
			var result = Get<SocialDebtAddedEventArgs>(() => new SocialDebtAddedEventArgs(), 128);
			result.Character = character;
			result.Debt = debt;
			return result;
		}

		private SocialDebtAddedEventArgs() { }

		public Character Character { get; private set; }
		public SocialDebt Debt { get; private set; }

		protected override void OnRelease() {
			this.Character = null;
			this.Debt = null;
		}
	}
}
