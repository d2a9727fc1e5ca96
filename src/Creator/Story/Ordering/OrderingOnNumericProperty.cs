/*
 * Turns a numeric property of T into an ordering that sorts objects by that value, ascending or
 * descending. The direction sets both the readable name and the blueprint name, matching the two
 * registrations in StoryOrderingFactory. The property's help text and its child nodes are adopted
 * by this node. Story and game refs are passed to the property by hand, since it is not itself a
 * child.
 */
using System;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Ordering
{
    internal class OrderingOnNumericProperty<T> : StoryParentNode, IOrdering<T>
        where T : class
    {
        private INumericProperty<T> Property;
        private bool Ascending;

        public static string GetReadableName(Type type) { return CreatorHelper.GetReadableName(type, typeof(INumericProperty<>), "Property"); }
        /// <summary>
        /// Example for ascending, property class X and T = House:
        /// "OrderingOnNumberProperty|X|House".
        /// </summary>
        public static string GetBlueprintName(Type type) { return "OrderingOnNumberProperty" + "|" + type.Name + "|" + typeof(T).Name; }
        public static string GetReadableNameDesc(Type type) { return CreatorHelper.GetReadableName(type, typeof(INumericProperty<>), "Property") + " Descending"; }
        /// <summary>
        /// The descending blueprint inserts "|Descending|", so the two directions stay distinct
        /// when saved.
        /// </summary>
        public static string GetBlueprintNameDesc(Type type) { return "OrderingOnNumberProperty" + "|Descending|" + type.Name + "|" + typeof(T).Name; }

        public OrderingOnNumericProperty(INumericProperty<T> property, bool ascending = true)
            : base(ascending ? GetReadableName(property.GetType()) : GetReadableNameDesc(property.GetType()))
        {
            this.Ascending = ascending;
            this.Property = property;

            // Help texts are joined with a blank line between them. The property must be a
            // StoryNode.
            string propertyHelpInfo = (this.Property as StoryNode).HelpInfo;
            if (!string.IsNullOrEmpty(propertyHelpInfo))
            {
                if (!string.IsNullOrEmpty(this.HelpInfo)) { this.HelpInfo += System.Environment.NewLine + System.Environment.NewLine; }
                this.HelpInfo += propertyHelpInfo;
            }

            this.Serialization.BlueprintName = this.Ascending ? OrderingOnNumericProperty<T>.GetBlueprintName(property.GetType()) : OrderingOnNumericProperty<T>.GetBlueprintNameDesc(property.GetType());
            StoryParentNode parentNode = property as StoryParentNode;
            if (parentNode != null)
            {
                // A property that is an editor collection node is rejected with an exception
                // before its children are copied.
                if (parentNode is Editor.IEditorCollectionNode) { throw new Exception("Collections not supported"); }
                // Only the property's children are adopted as fixed children, not the property
                // itself.
                for (int i = 0; i < parentNode.NumChildren; i++) { this.AddFixedChild(parentNode.GetChild(i) as StoryNode); }
            }
        }

        /// <summary>
        /// The property sits outside the node tree, so it is given the story and game refs here.
        /// </summary>
        protected override void OnRefsUpdated()
        {
            (this.Property as StoryNode).SetRefs(this.Story, this.Game);
        }

        public int Compare(T x, T y)
        {
            // A null on either side compares as equal to anything.
            if (x == null || y == null) { return 0; }
            float test = this.Property.GetValue(x);
            float against = this.Property.GetValue(y);
            // Example: values 3 and 7 give Sign(-4) = -1 when ascending, so x sorts first, and +1
            // when descending. A NaN difference makes Math.Sign throw ArithmeticException.
            if (this.Ascending) { return Math.Sign(test - against); }
            else { return Math.Sign(against - test); }
        }
    }
}
