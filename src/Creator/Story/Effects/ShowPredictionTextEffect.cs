using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	/// <summary>
	/// An effect that makes the game predict that the given ChoiceEvent will occur when it is about to
	/// make an outcome prediction. Used for random choices that have no player control.
	/// </summary>
	class ShowPredictionTextEffect : StoryNodeEffect
	{
		StoryStringNode TextScript;

		public ShowPredictionTextEffect()
			: base(null, null)
		{
			Serialization.TextKeyName = "PredictionText";
			// Earlier ordering lets the prediction text come before other effects' descriptions.
			Ordering = StoryNodeEffectOrdering.Earlier;
			HelpInfo = @"Will show the given text to describe this effect when the game is predicting the
outcome of a choice.";
			AddFixedChild(TextScript = new StoryStringNode(StringPropertySize.Large, false, "Text"));
			// The text is stored as a text attribute under "PredictionText".
			TextScript.Serialization.Mode = SerializationMode.TextAttribute;
		}

		/// <summary>
		/// It has no gameplay effect; it only supplies the description.
		/// </summary>
		public override void Do(EventUpdate update, Decision decision)
		{
		}

		public override string GetDescriptionScript()
		{
			return TextScript.GetValue();
		}
	}
}
