/*
 * Relative story property for houses that pairs MilitarySizeProperty (the Total of GetStrength)
 * with MilitaryMaxSizeProperty (the Total of GetMaxStrength). How the two are compared comes
 * entirely from RelativeNumericProperty.
 */
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
  class MilitarySizeRelativeProperty : RelativeNumericProperty<House, MilitarySizeProperty, MilitaryMaxSizeProperty>
  {
  }
}
