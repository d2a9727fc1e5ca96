/*
 * Choice prerequisite typed on secrets; it adds nothing to its base.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator
{
    internal class SecretPrerequisite : ChoicePrerequisite<Secret>
    {
    }
}
