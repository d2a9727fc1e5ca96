/*
 * Binds the inverted choice prerequisite to the Secret type, adding no behaviour.
 */
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions
{
    internal class SecretPrerequisiteInverted : ChoicePrerequisiteInverted<Secret>
    {

    }
}
