/*
 * Numeric story property giving the length of a character's ChildList, or 0 for null, with a range
 * of 0 to 100.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator
{
	class NumChildrenProperty : NumericProperty<Character>
	{
		public NumChildrenProperty() : base(0, 100)
		{
		}

		public override float GetValue(Character character) =>
			character == null ? 0 : character.ChildList.Count;

		public override string GetDescriptionScript() => "children";
	}
}
