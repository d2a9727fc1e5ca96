/*
 * An immutable skill bonus granted by a trait type to one role. It is always role-sensitive. Its
 * reason text is the signed amount followed by the unparsed reason script.
 */
using System;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
    class TraitSkillBonus : ISkillBonus
    {
        public Type TraitType { get; private set; }
        public HouseRole Role { get; private set; }
        public bool IsPercentage { get; private set; }
        public float Amount { get; private set; }
        private readonly string ReasonScript;

        public TraitSkillBonus(Type traitType, HouseRole role, bool isPercentage, float amount, string reasonScript)
        {
            TraitType = traitType;
            Role = role;
            IsPercentage = isPercentage;
            Amount = amount;
            ReasonScript = reasonScript;
        }

        public bool IsRoleSensitive { get { return true; } }

        public LazyText GetReasonDescription()
        {
            // For example, an amount of -5 that is not a percentage gives "<cv>-5</cv> " followed
            // by the reason script.
            return LazyText.Get("<cv>" + (Amount > 0 ? "+" : "") + Amount.ToString("n0") + (IsPercentage ? "%" : "") + "</cv> ", ReasonScript);
        }
    }
}
