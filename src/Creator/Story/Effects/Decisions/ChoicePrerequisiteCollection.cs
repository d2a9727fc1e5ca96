/*
 * Holds the authored list of prerequisites for a choice, answering whether all of them are met and
 * building their combined text. Its serialized content is appended to the parent element rather
 * than written as a separate block.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions
{
	class ChoicePrerequisiteCollection : StoryCollectionNode<ChoicePrerequisite>
	{
		static string thisHelpInfo = "List of prerequisites that must be met for this element to be enabled.  A \r\n" +
			"prerequisite is either an object matcher that successfully matches an object, \r\n" +
			"or a list matcher that matches a minimum amount of objects.";

		public bool HasPrerequisites
		{
			get { return NumDynamicChildren > 0; }
		}

		public ChoicePrerequisiteCollection() : base("Prerequisites", thisHelpInfo)
		{
			Serialization.Mode = SerializationMode.AppendToParent;
		}
	
		/// <summary>
		/// Stops at the first unmet prerequisite. An empty collection counts as met.
		/// </summary>
		public bool MeetsPrerequisites()
		{
			for (int i = 0; i < NumDynamicChildren; i++)
			{
				if (!(GetDynamicChild(i) as ChoicePrerequisite).IsMet())
				{
					return false;
				}
			}
			return true;
		}
	
		/// <summary>
		/// Returns null when empty. Otherwise a "Prerequisites" header is followed by one line per
		/// prerequisite, and every line break, including breaks inside a child's text, gets a "- "
		/// bullet. A child line that already began with "-" becomes "---". For example, two
		/// children A and B give "Prerequisites\n- A\n- B".
		/// </summary>
		public string GetDescriptionScript()
		{
			string descriptionScript = null;
			if (NumDynamicChildren > 0)
			{
				descriptionScript += "Prerequisites";
				for (int i = 0; i < NumDynamicChildren; i++)
				{
					ChoicePrerequisite prerequisite = GetDynamicChild(i) as ChoicePrerequisite;
					descriptionScript += Environment.NewLine + prerequisite.GetDescriptionScript();
				}
				if (descriptionScript.Contains(Environment.NewLine))
				{
					descriptionScript = descriptionScript.Replace(Environment.NewLine, Environment.NewLine + "- ");
					descriptionScript = descriptionScript.Replace(Environment.NewLine + "- -", Environment.NewLine + "---");
				}
			}
			return descriptionScript;
		}
	}
}
