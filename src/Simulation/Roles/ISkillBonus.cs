/*
 * A skill bonus: a flat or percentage amount, optionally tied to one house role, with a reason
 * that may be null.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
    internal interface ISkillBonus
    {
        bool IsRoleSensitive { [Pure]get; }
        HouseRole Role { [Pure]get; }
        bool IsPercentage { [Pure]get; }
        float Amount { [Pure]get; }

        [Pure, CanBeNull]
        LazyText GetReasonDescription();
    }
}
