/*
 * Story-context element that refers to an assignment and is hidden from the editor. The
 * parameterless constructor passes a null name, help text and variable name.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;

namespace Telmetra.StarDynasties.Engine.Simulation.MurderSys
{
    [HideFromEditor]
    internal class RelatedAssignment : RelatedEntity<Assignment>
    {
        public RelatedAssignment()
            : this(null, null, null) {}

        public RelatedAssignment(string name = null, string helpInfo = null, string variableName = null)
            : base(name, helpInfo, variableName, true, true)
        {
        }
    }
}
