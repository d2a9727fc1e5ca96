/*
 * Abstract base for filters that test a number against an adjustable range. The range is held in a
 * StoryNumberPairNode added as a fixed child. The Min and Max properties read and write that
 * node's X and Y values and keep no copy of their own. Subclasses compare their own computed value
 * against Min and Max.
 */
using System;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Story.Ordering;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Filter
{
    using Telmetra.StarDynasties.Engine.Simulation;
    using Telmetra.StarDynasties.Engine.UI;

    internal abstract class FilterOnNumber<T> : ComplexFilter<T>
    {
        /// <summary>
        /// Min and Max keep no value of their own: every read and write goes through this node.
        /// </summary>
        protected StoryNumberPairNode Between { get; private set; }
        protected float Min { get { return this.Between.GetValueX(); } set { this.Between.SetValueX(value); } }
        protected float Max { get { return this.Between.GetValueY(); } set { this.Between.SetValueY(value); } }

        public FilterOnNumber(string name, string helpInfo, float minValue = -100, float maxValue = 100)
            : base(name, helpInfo)
        {
            // The node is created once, as a fixed child. The constructor's minValue and maxValue,
            // -100 and 100 by default, are passed through as its bounds.
            this.AddFixedChild(this.Between = new StoryNumberPairNode("Range", "Min", "Max", minValue, minValue, maxValue, maxValue, minValue, maxValue));
        }

        public FilterOnNumber(string name, float minValue = -100, float maxValue = 100) : this(name, null, minValue, maxValue) { }

        public FilterOnNumber(float minValue = -100, float maxValue = 100) : this(null, null, minValue, maxValue) { }
    }
}
