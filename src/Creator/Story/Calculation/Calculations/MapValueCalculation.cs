/*
 * Maps the result of a child calculation through a piecewise-linear table of From/To points kept
 * sorted by From. Each MapFromTo point holds a back-reference to its owner and asks it to re-sort
 * whenever either of its values changes. The constructor, AddChild and OnLoad give every point
 * that reference. GetValue relies on the ascending order: it optionally clamps to the end points,
 * then interpolates between neighbouring points, extending the end segments for inputs beyond the
 * table.
 */
using System;
using log4net;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations {

    [UseReadableName("Math - Map Value")]
    internal class MapValueCalculation : StoryCollectionNode<MapValueCalculation.MapFromTo>, IStoryCalculation {
        /// Inner class that stores the from-to mapping
        internal class MapFromTo : StoryNumberPairNode {
            /// <summary>
            /// The owner to re-sort on edits; it stays null until the owner sets it, and while it
            /// is null, edits do not re-sort.
            /// </summary>
            public MapValueCalculation MapValueCalculation;

            public MapFromTo() : this(0, float.MinValue, float.MaxValue, 0, float.MinValue, float.MaxValue) {
            }

            public MapFromTo(float defaultFrom = 0, float minFrom = float.MinValue, float maxFrom = float.MaxValue,
                             float defaultTo = 0, float minTo = float.MinValue, float maxTo = float.MaxValue)
                : base("Map", "From", "To", defaultFrom, minFrom, maxFrom, defaultTo, minTo, maxTo) {
            }

            protected override void OnXChanged() {
                if (MapValueCalculation != null) MapValueCalculation.SortChildren();
            }

            protected override void OnYChanged() {
                if (MapValueCalculation != null) MapValueCalculation.SortChildren();
            }
        }

        /// <summary>
        /// Used only for the input picker: it allows numeric properties, but no filter or
        /// range-multiplier calculations and no nested MapValueCalculation.
        /// </summary>
        private static StoryCalculationFactory CalculationChildFactory = new StoryCalculationFactory(true, false, false, "MapValueCalculation");

        private CalculationPicker Calculation;



        private StoryBoolNode ClampMapping;

        /// <summary>
        /// Base value plus 2; the constructor starts the table with two mappings.
        /// </summary>
        public override int MinRemovableChild {
            get {
                return base.MinRemovableChild + 2;
            }
        }

        public MapValueCalculation() : base() {
            HelpInfo =  "The map calculation takes a number and maps it to (i.e returns) another number \r\n" +
                "based on what range the source number is in. For example, if you are mapping 1->2 \r\n" +
                "and 2->4, the number 1.5 will be mapped to 3 (1.5 is midway between the source \r\n" +
                "range of 1 and 2, and 3 is midway between the target range of 2 and 4).\r\n\r\n" +

                "If you define multiple source ranges, then the relevant source range is identified\r\n" +
                "before the number is mapped. So, if we extend the previous example with another\r\n" +
                "mapping 3->10, 1.5 would still map to 3, but 2.5 would map to 7.";
            
            Serialization.DynamicChildName = "MapFromTo";
            Serialization.FixedChildBlueprintName = "MapFromTo";

            AddFixedChild(Calculation = new CalculationPicker(CalculationChildFactory));
            AddFixedChild(ClampMapping = new StoryBoolNode("Clamp Value",
                "If you DO NOT tick Clamp Value, any number smaller than the smallest source value \r\n" +
                "is mapped by extending the smallest source range.For example, in the previous\r\n" +
                "example, the source number 0.5 would map to 1 because a decrement of 0.5 in the\r\n" +
                "source range equates to a decrement of 1 in the target range. Similarly, any number\r\n" +
                "larger than the largest source value is mapped by extending the largest source\r\n" +
                "range. In the previous example, the source number 3.5 would map to 10, because an\r\n" +
                "increment of 0.5 in the source range equates to an increment of 3 in the target\r\n" +
                "range.\r\n\r\n" +
                
                "If however you tick Clamp Value, any number smaller than the smallest source value\r\n" +
                "will return the value to which the smallest source value is mapped. Similarly any\r\n" +
                "number larger than the largest source value will return the value to which the\r\n" +
                "largest source value is mapped.", true));

            // Defaults of 0->0 and 1->1 make a new node return its input unchanged between 0 and
            // 1.
            AddDynamicChild(new MapFromTo() { MapValueCalculation = this });
            AddDynamicChild(new MapFromTo(1, float.MinValue, float.MaxValue, 1, float.MinValue, float.MaxValue) { MapValueCalculation = this });
        }

        public override void AddChild(string nodeType) {
            base.AddChild(nodeType);

            // Re-links every point, including the one the base just added, then sorts so the new
            // point takes its place by From.
            for(int i = 0; i < NumDynamicChildren; i++) {
                (GetDynamicChild(i) as MapFromTo).MapValueCalculation = this;
            }

            SortChildren();
        }

        protected override void OnLoad(CreatorPack creatorPack) {
            base.OnLoad(creatorPack);

            // Loaded mappings get the back-reference too, so editing their values re-sorts the list.
            for(int i = 0; i < NumDynamicChildren; i++) {
                (GetDynamicChild(i) as MapFromTo).MapValueCalculation = this;
            }
        }

        public float GetValue() {
            float value = Calculation.GetValue();

            if(ClampMapping.IsChecked) {
                // Index 0 and the last index hold the smallest and largest From because the list
                // is sorted; with 1->2 and 3->10, an input of 0.5 returns 2 and 3.5 returns 10.
                var minMapFromTo = GetDynamicChild(0) as MapFromTo;
                if (value <= minMapFromTo.GetValueX()) {
                    return minMapFromTo.GetValueY();
                }

                var maxMapFromTo = GetDynamicChild(NumDynamicChildren - 1) as MapFromTo;
                if (value >= maxMapFromTo.GetValueX()) {
                    return maxMapFromTo.GetValueY();
                }
            }

            // since we are sorted. we know that the next one always has a larger source value

            var lastMapFromTo = GetDynamicChild(0) as MapFromTo;
            for (int i = 1; i < NumDynamicChildren; i++) {
                var choice = GetDynamicChild(i) as MapFromTo;

                // Example with 1->2, 2->4, 3->10 and input 2.5: at i=1, From 2 is below 2.5; at
                // i=2, From 3 is not, so it interpolates between 2->4 and 3->10, which the help
                // text gives as 7. An unclamped input below the first From matches at i=1 and
                // extends the first segment.
                if(value <= choice.GetValueX()) {
                    return ExtraMath.LinearMap(value, lastMapFromTo.GetValueX(), choice.GetValueX(),
                        lastMapFromTo.GetValueY(), choice.GetValueY());
                }

                lastMapFromTo = choice;
            }

            // Values above the last source point, when not clamped, extend the largest source range.
            if (NumDynamicChildren > 1) {
                // Reached only when the input exceeds every From; the last two points define the
                // segment that is extended past the end.
                var prevMapFromTo = GetDynamicChild(NumDynamicChildren - 2) as MapFromTo;
                return ExtraMath.LinearMap(value, prevMapFromTo.GetValueX(), lastMapFromTo.GetValueX(),
                    prevMapFromTo.GetValueY(), lastMapFromTo.GetValueY());
            }

            // With under two mappings there is no range to map through, so this returns 0.
            return 0;
        }

        public void SortChildren() {
            SortDynamicChildren((n1, n2) => {
                var mft1 = n1 as MapFromTo;
                var mft2 = n2 as MapFromTo;

                // Orders by ascending From using the sign of the difference; equal From values
                // compare as 0, leaving their relative order to SortDynamicChildren.
                return Math.Sign(mft1.GetValueX() - mft2.GetValueX());
            });
        }
    }
}
