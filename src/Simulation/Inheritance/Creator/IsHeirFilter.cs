using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance.Creator
{
	/// <summary>
	/// Used by story creator to determine if a character is an heir to a house, and if so, wether that house
	/// is a great, leading, or ruling house.
	/// </summary>
	class IsHeirFilter : Filter<Character>
	{
		[System.Reflection.Obfuscation(Exclude = true)]
		private enum HeirRank
		{
			Any,
			Ruling,
			Leading,
			Great,
		}

		StoryEnumSelectionNode<HeirRank> HeirRankSelector;


        public IsHeirFilter()
            : base()
		{
			AddFixedChild( HeirRankSelector = new StoryEnumSelectionNode<HeirRank>() );
		}


		public override bool PassesFilter(Character character)
		{
			if (character != null)
			{
				CharacterInheritance inheritance = character.Get<CharacterInheritance>();
				if (inheritance != null)
				{
					House highestRuling = inheritance.HighestRankingRulingHouseWhereHeir;
					// Someone who is heir to no house fails for every rank, Any included.
					if (highestRuling == null) return false;

					HeirRank requiredRank = HeirRankSelector.GetSelectedItem();

					// Any heir rank required, this is true since we already know this character
					// is in inheritance in at least one (probably ruling) house
					if (requiredRank == HeirRank.Any) return true;

					// Ruling house rank is required:
					else if (requiredRank == HeirRank.Ruling)
					{ return highestRuling.GetHouseType() >= HouseType.Ruling; }
					// Leading house rank is required:
					else if (requiredRank == HeirRank.Leading)
					{ return highestRuling.GetHouseType() >= HouseType.Leading; }
					// Great house rank is required:
					else if (requiredRank == HeirRank.Great)
					{ return highestRuling.GetHouseType() >= HouseType.Archon; }
				}
			}
			// Also reached for null characters, characters without inheritance data, and unknown
			// ranks.
			return false;
		}


        public override string GetDescriptionScript()
        {

            HeirRank required = HeirRankSelector.GetSelectedItem();

            // Uses the enum name, for example "an heir to a Great house".
            return "an heir to " + (required == HeirRank.Any ? "any" : "a " + required.ToString()) + " house";
        }
	}
}
