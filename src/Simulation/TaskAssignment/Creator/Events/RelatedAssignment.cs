/*
 * Context element that binds an assignment entity to a story variable. It is hidden from the
 * editor and never mandatory-locked. The parameterless constructor delegates with name, help text
 * and variable name all null.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Events
{
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

	[HideFromEditor]
	internal class RelatedAssignment : RelatedEntity<Assignment>
	{
		public RelatedAssignment()
			: this(null, null, null)
		{
		}

		public RelatedAssignment(string name = null, string helpInfo = null, string variableName = null)
			: base(name, helpInfo, variableName, isMandatoryLocked: false)
		{
		}
	}
}
