/*
 * Flattens HairData's dark, light and mid colour lists, in that order and keeping colours that
 * repeat across lists, into one read-only list.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Appearance;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Appearance
{
	public static class HairColorSet
	{
        private static readonly List<RGBColor> _ColorList;
        public static IList<RGBColor> ColorList { get; private set; } 

		static HairColorSet()
		{
            _ColorList = new List<RGBColor>();
            // The read-only view wraps _ColorList, so it shows the colours the loops below add.
            ColorList = _ColorList.AsReadOnly();

            for (int i = 0; i < HairData.DarkColorList.Count; i++)
                _ColorList.Add(HairData.DarkColorList[i].Color);

            for (int i = 0; i < HairData.LightColorList.Count; i++)
                _ColorList.Add(HairData.LightColorList[i].Color);

            for (int i = 0; i < HairData.MidColorList.Count; i++)
                _ColorList.Add(HairData.MidColorList[i].Color);

		}
	}
}
