/*
 * Abstract base for numeric properties of type T that are parent nodes. A property gives a value
 * per object plus a MinRange and MaxRange, -100 to 100 by default. Range filters use those bounds
 * for their range.
 */
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Property
{
    internal abstract class NumericProperty<T> : StoryParentNode, INumericProperty<T>
    {
        public abstract float GetValue(T obj);

        /// <summary>
        /// These bounds are not applied to GetValue here. NumericPropertyBetweenFilter uses them as
        /// its range bounds.
        /// </summary>
        public float MinRange { get; protected set; }
        public float MaxRange { get; protected set; }

        public NumericProperty(string name = null, string helpInfo = null, float minRange = -100, float maxRange = 100)
            : base(name, helpInfo)
        {
            MinRange = minRange;
            MaxRange = maxRange;

            // With no name given, one readable name serves as both the display name and the
            // serialization identifier.
            if (name == null) { this.Serialization.IdentifierName = this.Name = CreatorHelper.GetReadableName(this.GetType(), "Property"); }
        }

        public NumericProperty(float minRange, float maxRange) : this(null, null, minRange, maxRange) { }

        public abstract string GetDescriptionScript();
    }
}
