/*
 * Describes an entity state as a text element with an icon, alternative text, tooltip and optional
 * context object, plus an importance flag and a group number. The three constructors differ only
 * in how the icon is given: a ready image, an image ID with a color, or an image ID drawn in
 * white. The two image ID constructors both chain to the first constructor.
 */
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.Simulation.States
{
    internal class SimpleEntityState : SimpleTextElement, IEntityState
    {
        public bool IsImportant { get; protected set; }

        /// <summary>
        /// Defaults to 3000 in each constructor when no group is passed.
        /// </summary>
        public int Group { get; protected set; }

        public SimpleEntityState(bool isImportant, IImage image, string altText, LazyText tooltipText,
                                 object contextObject = null, int group = 3000)
            : base(altText, image, contextObject, tooltipText)
        {
            IsImportant = isImportant;
            Group = group;
        }

        public SimpleEntityState(bool isImportant, string imageID, 
                                 RGBColor color, string altText, LazyText tooltipText,
                                 object contextObject = null, int group = 3000)
            : this(isImportant, new SimpleImageRef(imageID, color), altText, tooltipText, contextObject, group)
        {
        }

        public SimpleEntityState(bool isImportant, string imageID,
                                 string altText, LazyText tooltipText,
                                 object contextObject = null, int group = 3000)
        : this(isImportant, new SimpleImageRef(imageID, Utility.RGBColors.White), altText, tooltipText, contextObject, group)
        {}
    }
}
