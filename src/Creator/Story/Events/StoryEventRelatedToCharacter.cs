using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using log4net;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Events
{
	/// <summary>
	/// A base class for story events related to a Character
	/// </summary>
	[HideFromEditor()]
	abstract class StoryEventRelatedToCharacterBase : Storylet, IParamedStoryEvent<Character>
	{
		/// <summary>
		/// Set from the first child of StoryNodeContext, which holds the character the event is
		/// evaluated against.
		/// </summary>
		protected RelatedCharacter RelatedCharacter { get; private set; }

		public StoryEventRelatedToCharacterBase()
			: this(false)
		{
		}

		/// <param name="isMTTHinYears">If true, then the MTTH for this event will be interpreted in years rather than minutes</param>
		/// <param name="variableName">The variable to use when storing this relationship for the parent story node context</param>
		public StoryEventRelatedToCharacterBase(bool isMTTHinYears = false, string variableName = null)
			: base(null, null, isMTTHinYears)
		{
			// The variable name lets the parent context refer to this character by a fixed name,
			// as the player-character event does.
			RelatedCharacter = new RelatedCharacter(null, null, variableName);
			// Non-removable so the editor cannot delete the entity slot that Do, DoDebug and
			// GetSelectionWeight write into.
			StoryNodeContext.AddNonRemovableChild(RelatedCharacter);
		}

		public StoryEventRelatedToCharacterBase(Config config, string variableName = null)
			: base (config)
		{
			RelatedCharacter = new RelatedCharacter(null, null, variableName);
			StoryNodeContext.AddNonRemovableChild(RelatedCharacter);
		}

		protected override void OnRefsUpdated()
		{
			// The first child of this node must be a RelatedCharacter. In older serialized
			//  versions, however, we didn't know about that dependency, so if we are refreshing
			//  references on such an object, we might need to set it manually
			if (StoryNodeContext.NumChildren > 0)
			{
				// If child 0 is not a RelatedCharacter the cast yields null, and the next Do would
				// then throw when assigning Entity.
				RelatedCharacter = StoryNodeContext.GetChild(0) as RelatedCharacter;
			}
		}

		/// <summary>
		/// The entity must be assigned before the conditions are tested, because they read it
		/// through RelatedCharacter.
		/// </summary>
		public void Do(Character character)
		{
			RelatedCharacter.Entity = character;
			TestConditionsAndTriggerStochastically();
		}

		/// <summary>
		/// Debug path: it skips the stochastic roll and tests the conditions directly.
		/// </summary>
		public void DoDebug(Character character)
		{
			RelatedCharacter.Entity = character;
			TestConditionsAndTrigger(isTraceDebugEnabled: true);
		}
	}

	/// <summary>
	/// A base class for story events related to a Character that are associated with a weight in determining
	/// which event is triggered.
	/// </summary>
	[HideFromEditor()]
	abstract class WeightedStoryEventRelatedToCharacterBase : StoryEventRelatedToCharacterBase, IWeightedStoryEvent<Character>
	{
		/// <summary>
		/// Shown as editor help for the Selection Weight picker.
		/// </summary>
		private const string SelectionWeightHelpInfo = "This is the relative likelihood that this story (if the required context is \r\nmatched) is chosen. Zero means the story is never chosen.";

		CalculationPicker SelectionWeight;

		public WeightedStoryEventRelatedToCharacterBase()
			 : base(new Config(null, null, false, "MTTH", null, 1f, null, true, true, true, true, false))
		{
			// Inserted at fixed position 4 so the picker sits among the Config-created children
			// rather than at the end.
			InsertFixedChild(4, SelectionWeight = new CalculationPicker("Selection Weight", SelectionWeightHelpInfo));
		}

		/// <summary>
		/// Returns 0 when the mandatory context does not match, so an unmatched story is never
		/// chosen, whatever its weight.
		/// </summary>
		public float GetSelectionWeight(Character character)
		{
			RelatedCharacter.Entity = character;
			float weight = 0;
			if (StoryNodeContext.HasMandatory())
				weight = SelectionWeight.GetValue();
			// Reset runs on both paths, so the entity set for this query does not leak into a
			// later evaluation.
			Reset();
			return weight;
		}
	}

	/// <summary>
	/// A story which relates, when specified in the ParentChildMap structure, to a Character,
	/// and which is not throttled
	/// </summary>
	class StoryEventRelatedToCharacter : StoryEventRelatedToCharacterBase
	{
		/// <summary>
		/// Passing true makes the MTTH count in years.
		/// </summary>
		public StoryEventRelatedToCharacter()
			: base(true)
		{
		}
	}

	/// <summary>
	/// A story which relates, when specified in the ParentChildMap structure, to a Character,
	/// and which is throttled
	/// </summary>
	class ThrottledStoryEventRelatedToCharacter : StoryEventRelatedToCharacterBase
	{
		private const string _HelpInfo = @"This story event related to a character is 'throttled'. This means that the
event will automatically trigger less frequently for characters that are outside
the player's visibility. For performance reasons, this type of story event 
should usually be preferred, except when some kind of per-turn check or activity 
is necessary (such as to clean up a flag).";

		/// <summary>
		/// Same years-based MTTH as the unthrottled form; only the help text differs here.
		/// </summary>
		public ThrottledStoryEventRelatedToCharacter()
			: base(true)
		{
			HelpInfo = _HelpInfo;
		}
	}
}
