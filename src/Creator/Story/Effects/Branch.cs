/*
 * Defines the abstract branch used by branching effects: each branch owns a note, a prerequisite
 * collection and a weight calculation as fixed children, and subclasses supply Do to say what
 * happens once the branch is picked. Callers test MeetsPrerequisites and read Weight before
 * choosing.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	/// <summary>
	/// A branch of a childen choice, such as in a branch number or story
	/// </summary>
	abstract class Branch : StoryParentNode, IEditorPeekableNode
	{
		public ChoicePrerequisiteCollection PrerequisiteCollection { get; private set; }

		private StoryStringNode CommentsNode;

		public string ShowIfCollapsed { get { return CommentsNode.GetValue(); } }

		private SumCalculation WeightCalc;
		/// <summary>
		/// Weight is recomputed from the calculation on every read; the branching effects clamp
		/// negative values to zero themselves.
		/// </summary>
		public float Weight { get { return WeightCalc.GetValue(); } }

		public Branch()
			: base("Branch", null)
		{
			// Inserted at index 0 so the editor note comes before every other fixed child.
			InsertFixedChild(0, CommentsNode = new StoryStringNode(StringPropertySize.Small, true, null, "Note", "This will be shown when the branch is collapsed in the editor"));
			AddFixedChild(PrerequisiteCollection = new ChoicePrerequisiteCollection());
			AddFixedChild(WeightCalc = new SumCalculation("Weight", "This is a sum calculation", 1));
			WeightCalc.Serialization.IdentifierName = "Weight";
		}

		public abstract void Do();

		public bool MeetsPrerequisites()
		{
			return PrerequisiteCollection.MeetsPrerequisites();
		}
	}
}
