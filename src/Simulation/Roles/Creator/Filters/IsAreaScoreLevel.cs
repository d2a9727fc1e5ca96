/*
 * Sorts a house's area score for one role into four bands and passes houses in the band chosen in
 * the editor. The Level enum's ordinal indexes LevelThresholdMin, so the enum order and the list
 * order must stay in step.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator.Filters
{
	using System.Collections.Generic;
	using System.Reflection;
	using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

	// Accepts a house whose area score in a specific role is within a certain level
	internal class IsAreaScoreLevel : ComplexFilter<House> 
	{
		[Obfuscation(Exclude = true)]
		private enum Level
		{
			Amazing,
			Good,
			Mediocre,
			Poor
		}

		/// <summary>
		/// Lower bounds per level, in enum order; each level's upper bound is the lower bound of
		/// the level before it.
		/// </summary>
		private static List<float> LevelThresholdMin = new List<float>() { 210, 140, 70, 0 };

		private readonly global::Telmetra.StarDynasties.Engine.Creator.Story.StoryEnumSelectionNode<HouseRole> RoleSelector;
		private readonly global::Telmetra.StarDynasties.Engine.Creator.Story.StoryEnumSelectionNode<Level> LevelSelector;

		public IsAreaScoreLevel()
		{
			AddFixedChild(this.RoleSelector = new global::Telmetra.StarDynasties.Engine.Creator.Story.StoryEnumSelectionNode<HouseRole>());
			AddFixedChild(this.LevelSelector = new global::Telmetra.StarDynasties.Engine.Creator.Story.StoryEnumSelectionNode<Level>());
		}

		public override bool PassesFilter(House house)
		{
			HouseAreaScores areaScores = house.Get<HouseAreaScores>();
			// Houses without area scores fail every level, including Poor.
			if (areaScores == null)
				return false;
			float scoreInRole = areaScores.GetRoleScore(RoleSelector.GetSelectedItem(), null);
			int selectedLevel = (int)LevelSelector.GetSelectedItem();
			float levelMin = LevelThresholdMin[selectedLevel];
			// Amazing has no level before it, so its upper bound is 1000. Example: Good gives
			// [140, 210), so a score of 150 passes and 210 falls into Amazing instead; scores
			// below 0, or 1000 and above, match no level.
			float levelMax = selectedLevel == 0 ? 1000f : LevelThresholdMin[selectedLevel - 1];
			return scoreInRole >= levelMin && scoreInRole < levelMax;
		}

		public override string GetDescriptionScript()
		{
			switch (LevelSelector.GetSelectedItem())
			{
				case Level.Amazing:
					return "amazing in " + RolesDom.GetRoleAreaName(RoleSelector.GetSelectedItem());
				case Level.Good:
					return "good in " + RolesDom.GetRoleAreaName(RoleSelector.GetSelectedItem());
				case Level.Mediocre:
					return "mediocre in " + RolesDom.GetRoleAreaName(RoleSelector.GetSelectedItem());
				default:
					return "poor in " + RolesDom.GetRoleAreaName(RoleSelector.GetSelectedItem());
			}
		}
	}
}
