using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	/// <summary>
	/// An effect that can be assocaited with a Story (such as one that is selected as part of a
	/// set of outcomes in a decision branch), that attaches a Sub-Event to a Story, which can
	/// then be thought of as a child event of that story. This is different from just branching 
	/// to a Sub-Event because it will appear in the Chapter... that sort of thing.
	/// 
	/// This effect causes the next story to be processed directly after the current story is finished.
	/// 
	/// Ordering is 'Final' -- this INSURES that it will always get called at the end of this effect
	/// collection
	/// </summary>
	[HideFromEditor(typeof(ICreateableInternal))]
	class SequencedStoryletEffect : Storylet, IStoryNodeEffect, IStoryContainingEffect, ISequencedStorylet
	{
		/// <summary>
		/// The ordering of this story effect, insuring that it will be processed after all other
		/// story effects
		/// 
		/// Ordering is 'Final' -- this INSURES that it will always get called at the end of this effect
		/// collection
		/// </summary>
		public StoryNodeEffectOrdering Ordering
		{
			get { return StoryNodeEffectOrdering.Final; }
		}

		/// <summary>
		/// A list of all of the storylets that are children of this effect
		/// </summary>
		public IList<Storylet> StoryletList { get { return _StoryLetList.AsReadOnlyReuse(); } }

		XList<Storylet> _StoryLetList = new XList<Storylet>();

		public SequencedStoryletEffect()
			: base("Sequenced Storylet")
		{
			HelpInfo = @"The following storylet will be triggered when the parent storylet is finished. i.e.
after the player has clicked OK.
        
Note that if the parent storyline is a decision, the following storylet will trigger
AFTER the branches of the decision, i.e. it will trigger no matter which choice the
player takes, after that choice is completely played out.";
			// The effect lists itself, because it is itself the storylet it contains.
			_StoryLetList.Add(this);
		}

		/// <summary>
		/// No work is done during the effect pass; triggering happens in ISequencedStorylet.Do.
		/// </summary>
		public void Do(EventUpdate update, Decision decision)
		{
		}

		#region ISequencedStorylet Members

		void ISequencedStorylet.Do()
		{
			// The conditions are tested, so the follow-up storylet can still be skipped.
			TestConditionsAndTrigger();
		}

		#endregion
	}
}
