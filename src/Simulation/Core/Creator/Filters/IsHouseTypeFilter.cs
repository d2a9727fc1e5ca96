/*
 * Passes a house whose GetHouseType() equals the type chosen in the HouseType child.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters
{
    class IsHouseTypeFilter : ComplexFilter<House>
    {
        #region Fixed Children
        readonly StoryEnumSelectionNode<HouseHeadType> HouseType;
        #endregion

        public IsHouseTypeFilter() : base(null)
        {
            AddFixedChild(HouseType = new StoryEnumSelectionNode<HouseHeadType>("House Type"));
        }

        public override bool PassesFilter(House house)
        {
            var type = HouseType.GetSelectedItem();
            // The cast maps by numeric value: Noble is 0, Baron 1, Duke 2 and Archon 3. The order
            // of HouseHeadType must therefore line up with Engine.HouseType.
            return house.GetHouseType() == (Engine.HouseType)type;
        }

        public override string GetDescriptionScript()
        {
            // Uses the enum name, for example "a Duke house".
            return "a " + HouseType.GetSelectedItem() + " house";
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public enum HouseHeadType
        {
            Noble,
            Baron,
            Duke,
            Archon,
        }
    }
}
