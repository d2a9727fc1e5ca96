/*
 * Three options, Yes, IfPrerequisitesMet and No, for describing an outcome.
 */
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions
{
    [Obfuscation(Exclude=true)]
    enum DescribeOutcome
    {
        Yes,
        IfPrerequisitesMet,
        No
    }
}
