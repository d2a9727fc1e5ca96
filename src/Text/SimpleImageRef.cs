/*
 * A fixed image reference pairing a sprite ID with a tint color, set only through its
 * constructors; the single-argument constructor tints white.
 */
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Text
{
    public class SimpleImageRef : IImage
    {
        public string ID {
            get;
            private set;
        }

        public RGBColor Color
        {
            get; private set;
        }

        public SimpleImageRef(string id, RGBColor color)
        {
            this.ID = id;
            this.Color = color;
        }

        public SimpleImageRef(string id) : 
            this(id, RGBColors.White)
        {
        }
    }
}
