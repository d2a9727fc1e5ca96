/*
 * Builds a plain-text population summary for the telemetry report. It counts living characters and
 * their outgoing relationships, and groups houses as leading, ruling but not leading, or not
 * ruling with living members. It then formats these counts and averages into one string. Every
 * figure is recomputed from the galaxy lists on each call, so the report reflects the state at the
 * moment it is requested and the class keeps no state beyond the game reference.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
	internal class CoreTelemetry : ITelemetryReportSource
	{
		#region Fields

		/// <summary>
		/// Game whose galaxy lists are queried on every report call; assigned once by the
		/// constructor.
		/// </summary>
		private readonly Game Game;

		#endregion Fields

		#region Constructors

		public CoreTelemetry(Game game)
		{
			Game = game;
		}

		#endregion

		#region Methods

		public LazyText GetTelemetryReport()
		{
			string text = string.Empty;

			text += Environment.NewLine + "Population Stats";
			text += Environment.NewLine + "----------------------------------------------------------------------";

			var numChars = Game.Galaxy.CharacterList.Count(c => c.IsAlive());
			// Counts relationships held by living characters, then narrows to those whose target
			// is also alive, so relationships to dead targets are included only in the first
			// figure.
			var numRelationships = Game.Galaxy.CharacterList.Where(c => c.IsAlive()).SelectMany(c => c.RelationshipList).Count();
			var numLivingRelationships = Game.Galaxy.CharacterList.Where(c => c.IsAlive()).SelectMany(c => c.RelationshipList).Where(r => r.TargetCharacter.IsAlive()).Count();
			// Ruler figures include only characters that are alive, rulers and legal; both counts
			// use relationships those rulers hold.
			var numRulerRelationships = 	Game.Galaxy.CharacterList
													.Where(c => c.IsAlive() && c.IsRuler() && c.IsLegal())
													.SelectMany(c => c.RelationshipList)
													.Count();
			var numLivingRulerRelationships = 	Game.Galaxy.CharacterList
													.Where(c => c.IsAlive() && c.IsRuler() && c.IsLegal())
													.SelectMany(c => c.RelationshipList)
													.Where(r => r.TargetCharacter.IsAlive())
													.Count();
			var numLeadingHouses = Game.Galaxy.HouseList.Where(h => h.IsLeading()).Count();
			var avgLeadingHousePopulation = Game.Galaxy.HouseList
													 .Where(h => h.IsLeading())
													 .Select(h => h.LivingMemberList.Count())
													 .Average();
			var numRulingHouses = Game.Galaxy.HouseList.Where(h => h.IsRuling() && !h.IsLeading()).Count();
			// DefaultIfEmpty makes this average 0 when no house is ruling without leading, because
			// Average on an empty sequence would throw.
			var avgRulingHousePopulation = Game.Galaxy.HouseList
													 .Where(h => h.IsRuling() && !h.IsLeading())
													 .Select(h => h.LivingMemberList.Count())
													 .DefaultIfEmpty()
													 .Average();
			// Non-ruling houses come from AllHouseList rather than HouseList, and a house counts
			// only while it still has at least one living member.
			var numNotRulingHouses = Game.Galaxy.AllHouseList
													 .Where(h => !h.IsRuling() && h.LivingMemberList.Any())
													 .Count();
			var avgNotRulingHousePopulation = Game.Galaxy.AllHouseList
													 .Where(h => !h.IsRuling() && h.LivingMemberList.Any())
													 .Select(h => h.LivingMemberList.Count())
													 .Average();

			text += Environment.NewLine;

			text += Environment.NewLine + "Num Entities Created: ~" + Game.GetNextUniqueID().ToString();
			text += Environment.NewLine + "Num Non-Destroyed Characters: " + Game.Galaxy.AllCharacterList.Count().ToString();
			text += Environment.NewLine + "Num Alive Characters: " + numChars.ToString();
			text += Environment.NewLine + "Num Relationships: " + numRelationships.ToString() + " (of which to living: " + numLivingRelationships.ToString() + ")";
			// Integer division truncates the averages, e.g. 25 relationships over 10 characters
			// prints 2, not 2.5.
			text += Environment.NewLine + "Avg Relationships Per Character: " + (numRelationships / numChars).ToString() + " (of which living: " + (numLivingRelationships / numChars).ToString() + ")";
			// Divides by the number of leading plus ruling houses rather than by a count of
			// rulers.
			text += Environment.NewLine + "Avg Ruler Relationships: " + (numRulerRelationships / (numLeadingHouses + numRulingHouses)).ToString() + " (of which living: " + (numLivingRulerRelationships / (numLeadingHouses + numRulingHouses)).ToString() + ")";
			text += Environment.NewLine + "Num Leading Houses: " + numLeadingHouses.ToString();
			// The n1 format prints one decimal place with group separators, e.g. 1234.56 prints as
			// 1,234.6 in an English culture.
			text += Environment.NewLine + "Avg Leading House Population: " + avgLeadingHousePopulation.ToString("n1");
			text += Environment.NewLine + "Num Ruling Houses: " + numRulingHouses.ToString();
			text += Environment.NewLine + "Avg Ruling House Population: " + avgRulingHousePopulation.ToString("n1");
			text += Environment.NewLine + "Num Non-Ruling Houses: " + numNotRulingHouses.ToString();
			text += Environment.NewLine + "Avg Non-Ruling House Population: " + avgNotRulingHousePopulation.ToString("n1");

			return LazyText.Get(text);
		}

		#endregion Methods
	}
}
