/*
 * Holds two float values that are edited together, each clamped to its own range, and saves them
 * as one attribute string "x;y" in invariant culture. SetValueX and SetValueY clamp with
 * TrimX/TrimY, check with IsXValid/IsYValid, and then store the value and call the change hook.
 * Subclasses can override all three steps. Loading from text skips clamping and validation, so
 * out-of-range saved values show up only through IsValid.
 */
using System;
using System.Globalization;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;

    internal class StoryNumberPairNode : StoryNode, IEditorNumberPairPropertyNode
    {
        /// <summary>
        /// The current values. Setters write them only after clamping and validation;
        /// SetValueFromText writes them directly.
        /// </summary>
        private float X;
        private float Y;

        private float DefaultX;
        private float DefaultY;

        /// <summary>
        /// The default bounds are float.MinValue and float.MaxValue, so with no range given any
        /// finite value is accepted.
        /// </summary>
        private float MinValueX;
        private float MaxValueX;

        private float MinValueY;
        private float MaxValueY;

        public string NameX { get; protected set; }
        public string NameY { get; protected set; }

        /// <summary>
        /// Validity is checked on the stored values, so it can be false after loading text that
        /// holds out-of-range numbers.
        /// </summary>
        public override bool IsValid => IsXValid(X) == null && IsYValid(Y) == null;

        public StoryNumberPairNode(string name, string helpInfo, string nameX, string nameY, float defaultX = 0, float minValueX = float.MinValue, float maxValueX = float.MaxValue, float defaultY = 0, float minValueY = float.MinValue, float maxValueY = float.MaxValue)
            : base(name, helpInfo)
        {
            Serialization.Mode = SerializationMode.Attribute;
            NameX = nameX;
            NameY = nameY;

            DefaultX = defaultX;
            X = DefaultX;
            MinValueX = minValueX;
            MaxValueX = maxValueX;

            DefaultY = defaultY;
            Y = DefaultY;
            MinValueY = minValueY;
            MaxValueY = maxValueY;
        }

        /// <summary>
        /// Same as the main constructor, with no help text.
        /// </summary>
        public StoryNumberPairNode(string name, string nameX, string nameY, float defaultX = 0, float minValueX = float.MinValue, float maxValueX = float.MaxValue, float defaultY = 0, float minValueY = float.MinValue, float maxValueY = float.MaxValue)
            : this(name, null, nameX, nameY, defaultX, minValueX, maxValueX, defaultY, minValueY, maxValueY)
        {
        }

        public float GetValueX()
        {
            return X;
        }

        public float GetValueY()
        {
            return Y;
        }

        public string SetValueX(float value)
        {
            // The value is clamped before it is checked. With a range of 0 to 10, an input of 15
            // is stored as 10 and null is returned.
            value = TrimX(value);
            string errorMessage = IsXValid(value);
            if (errorMessage == null)
            {
                X = value;
                // The hook runs only after a successful store.
                OnXChanged();
                return null;
            }
            else
            {
                // On an error the stored value is left unchanged.
                return errorMessage;
            }
        }

        public string SetValueY(float value)
        {
            value = TrimY(value);
            string errorMessage = IsYValid(value);
            if (errorMessage == null)
            {
                Y = value;
                OnYChanged();
                return null;
            }
            else
            {
                return errorMessage;
            }
        }

        protected override string GetValueAsText()
        {
            // Uses the invariant float format so the text reads back the same under any culture.
            return X.ToString(CultureInfo.InvariantCulture) + ";" + Y.ToString(CultureInfo.InvariantCulture);
        }

        protected override void SetValueFromText(string value)
        {
            // Resetting to the defaults first means a missing part keeps its default; "3.5" gives
            // X = 3.5 and Y = DefaultY.
            X = DefaultX;
            Y = DefaultY;
            if (!string.IsNullOrEmpty(value))
            {
                // "1.5;2" splits into ["1.5", "2"]; any parts after the second are ignored.
                string[] values = value.Split(';');
                if (values.Length > 0)
                {
                    // Invariant culture is tried first, then the current culture for text such as
                    // "1,5". If both fail, TryParse leaves X at 0, not at DefaultX.
                    if (!float.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out X))
                    {
                        float.TryParse(values[0], out X);
                    }
                }

                if (values.Length > 1)
                {
                    if (!float.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out Y))
                    {
                        float.TryParse(values[1], out Y);
                    }
                }
            }
        }

        protected virtual float TrimX(float value)
        {
            // Clamps to [MinValueX, MaxValueX]; with 0 and 10, -3 becomes 0 and 12 becomes 10.
            return Math.Min(MaxValueX, Math.Max(MinValueX, value));
        }

        protected virtual float TrimY(float value)
        {
            return Math.Min(MaxValueY, Math.Max(MinValueY, value));
        }

        protected virtual string IsXValid(float x)
        {
            // Returns an error message, or null when the value is in range.
            if (x < MinValueX)
            {
                return "Value too small";
            }
            else if (x > MaxValueX)
            {
                return "Value too large";
            }
            return null;
        }

        protected virtual string IsYValid(float y)
        {
            if (y < MinValueY)
            {
                return "Value too small";
            }
            else if (y > MaxValueY)
            {
                return "Value too large";
            }
            return null;
        }

        /// <summary>
        /// Empty hooks that subclasses override to react to a successful set.
        /// </summary>
        protected virtual void OnXChanged()
        {
        }

        protected virtual void OnYChanged()
        {
        }
    }
}
