/*
 * At the exhaustive integrity level only, walks every enabled character in the galaxy. It adds one
 * failure for each illicit romance in which either partner is disabled.
 */
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.RomanceSys;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys
{
	class RomanceIntegrityChecker : IIntegrityChecker
	{
		private readonly Game Game;


		public RomanceIntegrityChecker(Game game)
		{
			this.Game = game;
		}


		public void IntegrityCheck(IntegrityReport report)
		{
			if (report.IntegrityLevel == IntegrityLevel.Exhaustive)
				{
					foreach (var character in Game.Galaxy.CharacterList)
						{
							if (character.IsEnabled)
								{
									var romance = character.Get<CharacterRomance>();
									foreach (var illicit in romance.IllicitRomanceList)
										{
											if (!illicit.FirstPartner.IsEnabled || !illicit.SecondPartner.IsEnabled)
												{
													// The message names the partner who is not the
													// character being checked. If that character is not
													// FirstPartner, FirstPartner is the one named.
													report.AddFailure(character + " is in an illicit relationship with a dead character ("
																						+ (character == illicit.FirstPartner ? illicit.SecondPartner : illicit.FirstPartner) + ")");
												}
										}
								}
						}
				}
		}
	}
}
