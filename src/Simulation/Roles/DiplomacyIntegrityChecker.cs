/*
 * Checks that only ruling houses take part in ambassador exchange. At Exhaustive level or above it
 * walks every enabled house. It reports a failure when a non-ruling house has sent any ambassador,
 * and one more failure for each target house that is not ruling.
 */
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
	internal class DiplomacyIntegrityChecker
		: IIntegrityChecker
	{
		private readonly Game Game;
		private readonly RolesDom RolesDom;

		public DiplomacyIntegrityChecker(Game game)
		{
			Game = game;
			RolesDom = Game.Domains.Get<RolesDom> ();
		}

		public void IntegrityCheck (IntegrityReport report)
		{
			if (report.IntegrityLevel >= IntegrityLevel.Exhaustive)
			{
				var houses = Game.Galaxy.HouseList;
				for (int i = 0; i < houses.Count; i++)
					if (houses [i].IsEnabled)
					{
					var dipl = houses [i].Get <HouseDiplomacy> ();
						if (!houses [i].IsRuling () && dipl.HousesToWhichAmbassadorSent.Any())
							report.AddFailure (houses [i] + " has ambassadors but it is not a ruling house");
						// A non-ruling house that sends ambassadors to non-ruling houses is
						// reported once by the check above and again for each such target.
						foreach (var house in dipl.HousesToWhichAmbassadorSent)
							if (!house.IsRuling ())
								report.AddFailure (houses [i] + " has an ambassador sent to " + house + ", but the latter is not a ruling house");
					}
			}
		}
	}
}
