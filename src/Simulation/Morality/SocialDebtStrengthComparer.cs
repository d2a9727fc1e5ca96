/*
 * Orders debts by signed strength in ascending order, so the largest grievances sort first and the
 * largest favours last.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality {
	internal class SocialDebtStrengthComparer : IComparer<SocialDebt> {
		public int Compare(SocialDebt x, SocialDebt y) {
			if(x.Strength < y.Strength) return -1; 
			if(x.Strength > y.Strength) return 1;
			return 0;
		}
	}
}
