/*
 * Abstract base for numeric properties computed between an object and a second object picked
 * through a Link child. GetValue fetches the linked object, asks the subclass for the raw value
 * and clamps it to MinRange and MaxRange. When either object is missing, it falls back to a
 * neutral value.
 */
using System;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Property
{
    internal abstract class NumericPropertyOfRelationship<TObject, TOther> : StoryParentNode, INumericProperty<TObject>
        where TOther : class
    {
        protected Link<TOther> Link { get; private set; }

        /// <summary>
        /// Raw value from the subclass. It is clamped by the public GetValue and not called when
        /// either object is null.
        /// </summary>
        protected abstract float GetValue(TObject obj, TOther other);

        public float MinRange { get; protected set; }
        public float MaxRange { get; protected set; }

        public NumericPropertyOfRelationship(string name = null, string helpInfo = null, float minRange = -100, float maxRange = 100, string linkName = null)
            : base(name, helpInfo)
        {
            MinRange = minRange;
            MaxRange = maxRange;

            if (name == null) { this.Serialization.IdentifierName = this.Name = CreatorHelper.GetReadableName(this.GetType(), "Property"); }

            // linkName, null by default, is passed straight to the Link.
            this.AddFixedChild(this.Link = new Link<TOther>(linkName));
        }

        public NumericPropertyOfRelationship(float minRange, float maxRange) : this(null, null, minRange, maxRange) { }

        public float GetValue(TObject obj)
        {
            if (obj != null)
            {
                TOther other = this.Link.Get();
                // Clamped to the range. With -100 to 100, a raw value of 150 gives 100.
                if (other != null) { return Math.Min(MaxRange, Math.Max(MinRange, GetValue(obj, other))); }
            }
            // Fallback when obj or the linked object is null: 0 if the range includes 0, otherwise
            // the midpoint. A range of 10 to 50 gives 30.
            if (MinRange <= 0 && MaxRange >= 0) { return 0; }
            else { return (MinRange + MaxRange) / 2; }
        }

        public abstract string GetDescriptionScript();
    }
}
