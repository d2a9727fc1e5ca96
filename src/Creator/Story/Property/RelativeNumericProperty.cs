/*
 * Computes the ratio of one numeric property to another for the same object. Both properties are
 * created through their parameterless constructors and kept outside the node tree, so story and
 * game refs are passed to them by hand. The help text is assembled from both property names and
 * the range.
 */
using System;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Property
{
    internal class RelativeNumericProperty<TObject, TPropA, TPropB> : StoryNode, INumericProperty<TObject>
        where TPropA : INumericProperty<TObject>, new()
        where TPropB : INumericProperty<TObject>, new()
    {
        public float MinRange { get; protected set; }
        public float MaxRange { get; protected set; }

        /// <summary>
        /// Both properties must be StoryNodes: the constructor reads their names and OnRefsUpdated
        /// sets their refs through that cast.
        /// </summary>
        private TPropA PropertyA;
        private TPropB PropertyB;

        /// <summary>
        /// The parameterless constructor, required for new() constraints, fixes the range to 0 to
        /// 1.
        /// </summary>
        public RelativeNumericProperty()
            : this(0, 1)
        { }

        public RelativeNumericProperty(float minRange = 0, float maxRange = 1)
            : base(null, null)
        {
            this.MinRange = minRange;
            this.MaxRange = maxRange;
            this.PropertyA = new TPropA();
            this.PropertyB = new TPropB();

            // Reads the names of the freshly created properties. The range values appear through
            // float.ToString, so they follow the current culture.
            this.HelpInfo = "This is the ratio of " + Environment.NewLine +
                Environment.NewLine +
                (this.PropertyA as StoryNode).Name + Environment.NewLine +
                " to " + Environment.NewLine +
                (this.PropertyB as StoryNode).Name + Environment.NewLine +
                Environment.NewLine +
                "and is a value between " + this.MinRange.ToString() + " and " + this.MaxRange.ToString();
        }

        protected override void OnRefsUpdated()
        {
            (this.PropertyA as StoryNode).SetRefs(this.Story, this.Game);
            (this.PropertyB as StoryNode).SetRefs(this.Story, this.Game);
        }

        public float GetValue(TObject obj)
        {
            // A zero denominator gives 0 rather than dividing. Otherwise A = 30 and B = 60 give
            // 0.5. The ratio is not clamped, so A = 90 gives 1.5.
            float b = this.PropertyB.GetValue(obj);
            if (b == 0) { return 0.0f; }
            else { return this.PropertyA.GetValue(obj) / b; }
        }

        public virtual string GetDescriptionScript()
        {
            return this.PropertyA.GetDescriptionScript() + " relative to " + this.PropertyB.GetDescriptionScript();
        }
    }
}
