/*
 * Exposes the iris colours of FacialFeatureData as a read-only list, filled once by the static
 * constructor.
 */
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Appearance
{
    public static class EyeColorSet
    {
        private static readonly List<RGBColor> _ColorList;

        public static IList<RGBColor> ColorList { get; private set; }

        static EyeColorSet() {
            _ColorList = new List<RGBColor>();
            // The read-only wrapper is created before the loop but still shows the items the loop
            // adds afterwards.
            ColorList = _ColorList.AsReadOnly();
            for (int i = 0; i < FacialFeatureData.IrisColorList.Count; i++) _ColorList.Add(FacialFeatureData.IrisColorList[i].Item);
        }
    }
}
