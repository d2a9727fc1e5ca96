/*
 * Story filter that accepts a house only when its inheritance component names a heir. The help
 * text tells authors that a house can still be inherited without one.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance.Creator
{
	class HouseHasNaturalHeirFilter : Filter<House>
	{
		public HouseHasNaturalHeirFilter()
			: base()
		{
			HelpInfo = "The *natural* heir is the heir through kinship of the legal head. Note that \r\neven if a house does not have a natural heir, it will be inherited when it's \r\nlegal head dies, e.g. a baron's house is inherited by their duke if he dies \r\nwithout a natural heir.";
		}


		public override bool PassesFilter(House house)
		{
            RulingHouseInheritance inheritance = house.Get<RulingHouseInheritance>();
            // A missing component counts as failure rather than an error, so houses that are not
            // ruling houses are simply filtered out.
            return inheritance != null && inheritance.Heir != null;
		}


        public override string GetDescriptionScript()
        {
            return "to be naturally inherited by a kin member of its legal head";
        }
	}
}
