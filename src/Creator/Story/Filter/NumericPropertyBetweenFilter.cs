/*
 * Turns a numeric property of T into a filter that passes objects whose value lies in an inclusive
 * Min to Max range. The property's range sets the bounds, and its help text is appended to this
 * filter's. Its child nodes are adopted as fixed children of the filter, and story and game refs
 * are passed to it by hand. The blueprint name built here is the same one FilterFactory registers,
 * which links saved data to this wrapper.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Story.Ordering;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
    internal class NumericPropertyBetweenFilter<T> : FilterOnNumber<T>
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("NumericPropertyBetweenFilter");

        private INumericProperty<T> Property;

        /// <summary>
        /// Readable name: "In Range - " followed by the property's readable name.
        /// </summary>
        public static string GetReadableName(Type type) { return "In Range - " + CreatorHelper.GetReadableName(type, typeof(INumericProperty<T>), "Property"); }
        /// <summary>
        /// For a property class X and T = Character, this gives
        /// "NumericPropertyBetweenFilter|X|Character".
        /// </summary>
        public static string GetBlueprintName(Type type) { return "NumericPropertyBetweenFilter" + "|" + type.Name + "|" + typeof(T).Name; }

        /// <summary>
        /// The property's MinRange and MaxRange become the bounds of the Min/Max range node.
        /// </summary>
        public NumericPropertyBetweenFilter(INumericProperty<T> property)
            : base(GetReadableName(property.GetType()), property.MinRange, property.MaxRange)
        {
            this.Property = property;

            // The property must be a StoryNode for this cast to work. Help texts are joined with a
            // blank line between them.
            string propertyHelpInfo = (this.Property as StoryNode).HelpInfo;
            if (!string.IsNullOrEmpty(propertyHelpInfo))
            {
                if (!string.IsNullOrEmpty(this.HelpInfo)) { this.HelpInfo += System.Environment.NewLine + System.Environment.NewLine; }
                this.HelpInfo += propertyHelpInfo;
            }
            this.Serialization.BlueprintName = GetBlueprintName(property.GetType());

            StoryParentNode parentNode = property as StoryParentNode;
            // The property's children become fixed children of this filter. The property itself is
            // not added as a child.
            if (parentNode != null) { for (int i = 0; i < parentNode.NumChildren; i++) { this.AddFixedChild(parentNode.GetChild(i) as StoryNode); } }
        }

        /// <summary>
        /// The property is not in the node tree, so it gets the story and game refs here.
        /// </summary>
        protected override void OnRefsUpdated()
        {
            (this.Property as StoryNode).SetRefs(this.Story, this.Game);
        }

        public override bool PassesFilter(T obj)
        {
            float value = this.Property.GetValue(obj);
            // Both bounds are inclusive. With Min 10 and Max 50, a value of 50 passes and 50.5
            // fails.
            return value >= this.Min && value <= this.Max;
        }

        public override string GetDescriptionScript()
        {
            // "n0" rounds to whole numbers with group separators, so a Min of 0.4 is shown as "0"
            // while the test still uses 0.4.
            return "between <v>" + this.Min.ToString("n0") + "</v> and <v>" + this.Max.ToString("n0") + "</v> " + this.Property.GetDescriptionScript();
        }
    }
}
