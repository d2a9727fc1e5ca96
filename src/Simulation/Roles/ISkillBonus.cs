using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
    /// <summary>
    /// Skill bonus; role-sensitive bonuses apply only to their Role.
    /// </summary>
    internal interface ISkillBonus
    {
        bool IsRoleSensitive { [Pure]get; }
        [Pure]
        HouseRole Role { get; }
        /// <summary>
        /// When true, Amount is a percentage rather than a flat value.
        /// </summary>
        [Pure]
        bool IsPercentage { get; }
        [Pure]
        float Amount { get; }

        [Pure, CanBeNull]
        LazyText GetReasonDescription();
    }
}
