/*
 * Provides a float leaf node saved as a single attribute. SetValue clamps into [MinValue,
 * MaxValue] before validating and reports success with null or failure with a message. Loading
 * from text skips clamping, so IsValid rechecks the range.
 */
using System;
using System.Globalization;
using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
	internal class StoryNumberNode : StoryNode, IEditorNumberPropertyNode
	{
		protected float Value;

		private float DefaultValue;
		private float MinValue;
		private float MaxValue;

		/// <summary>
		/// Can be false after a load, since text loading does not clamp.
		/// </summary>
		public override bool IsValid { get { return (IsValueValid(Value) == null); } }

		
		
		
		//
		// Constructors
		//

		public StoryNumberNode(string name = null, string helpInfo = null) : base(name, helpInfo)
		{
			Serialization.Mode = SerializationMode.Attribute;
		}
		
		public StoryNumberNode(string name, string helpInfo, float defaultValue = 0, float minValue = float.MinValue, float maxValue = float.MaxValue) : this(name, helpInfo)
		{
			DefaultValue = defaultValue;
			Value = defaultValue;
			MinValue = minValue;
			MaxValue = maxValue;
		}
		
		public StoryNumberNode(string name, float defaultValue = 0, float minValue = float.MinValue, float maxValue = float.MaxValue) : 
			this(name, null, defaultValue, minValue, maxValue)
		{
		}
		
		
		
		
		//
		// Overrideable callbacks
		//
		
		public float GetValue()
		{
			return Value;
		}

		public string SetValue(float value)
		{
			// Clamping runs first, so with the default Trim a value always passes. With range 0 to
			// 10, SetValue(15) stores 10 and returns null.
			value = Trim(value);
			string isValid = IsValueValid(value);
			if (isValid == null)
			{
				Value = value;
				OnValueChanged();
				return null;
			}
			else
			{
				return isValid;
			}
		}
		
		protected override string GetValueAsText()
		{
			// Invariant culture keeps the text culture-neutral, for example "1.5" rather than
			// "1,5".
			return Value.ToString(CultureInfo.InvariantCulture);
		}
		
		protected override void SetValueFromText(string value)
		{
			// Unparseable or missing text falls back to the default and is not range-checked.
			// Parsing uses the invariant culture, then the current culture for older text.
			if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out Value) &&
				!float.TryParse(value, out Value))
			{
				Value = DefaultValue;
			}
		}
		
		
		
		
		//
		// Overrideable callbacks
		//

		protected virtual float Trim(float value)
		{
			// Clamps the value into the range, so -3 becomes 0 for a range of 0 to 10.
			return Math.Min(MaxValue, Math.Max(MinValue, value));
		}
		
		protected virtual string IsValueValid(float value)
		{
			if (value < MinValue)
				return "Value too small";
			if (value > MaxValue)
				return "Value too large";
			return null;
		}
		
		/// <summary>
		/// Called only from SetValue, not when the value is loaded from text.
		/// </summary>
		protected virtual void OnValueChanged()
		{
		}
	}
}
