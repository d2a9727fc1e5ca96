/*
 * Passes characters who were at the linked star system at some point within a window of past
 * turns. The window is set by two editable numbers and measured back from the galaxy's current
 * tick.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class WasLocatedAtFilter : FilterOnRelationship<Character, StarSystem> {
        private StoryNumberPairNode TurnsAgoRange;

        public WasLocatedAtFilter() : base(null) {
            // Both bounds default to 1 and may range from 0 up to float.MaxValue, so by default
            // the window covers exactly one tick ago.
            AddFixedChild(TurnsAgoRange = new StoryNumberPairNode("Turns Ago (Anytime Between):", "Min", "Max", 1.0f, 0.0f, float.MaxValue, 1.0f, 0.0f, float.MaxValue));
        }

        public override bool PassesFilter(Character obj) {
            StarSystem starSystem = OtherLink.Get();

            if (starSystem == null) {
                return false;
            }

            // Taking Min and Max makes the order of the two inputs irrelevant. For example, inputs
            // 5 and 2 give a minimum of 2 and a maximum of 5.
            int minMonthsAgo = (int) Math.Round(Math.Min(TurnsAgoRange.GetValueX(), TurnsAgoRange.GetValueY()));
            int maxMonthsAgo = (int) Math.Round(Math.Max(TurnsAgoRange.GetValueX(), TurnsAgoRange.GetValueY()));

            // The larger offset gives the earlier tick. With the current tick at 100 and inputs 5
            // and 2, the range queried is from tick 95 to tick 98.
            return obj.WasLocationBetween(starSystem, Game.Galaxy.CurrentTime.Tick - maxMonthsAgo, Game.Galaxy.CurrentTime.Tick - minMonthsAgo);
        }

        public override string GetDescriptionScript() {
            // The text shows the raw X and Y values in their entered order, formatted with no
            // decimals.
            return "previously located at " + OtherLink.GetDescriptionScript() + " between " + TurnsAgoRange.GetValueX().ToString("n0") + " and " + TurnsAgoRange.GetValueY().ToString("n0") + " turns ago";
        }
    }
}
