/*
 * Five house roles, each with a persisted value 0 to 4 equal to its position.
 */
using System.Reflection;
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles
{
    [Obfuscation(Exclude = true)]
    public enum HouseRole
    {
        /// <summary>
        /// Only Administration has an explicit numeric value, 0; the others follow by position,
        /// which matches their persisted values.
        /// </summary>
        [UsedImplicitly, PersistableEnumValue(0)]
        Administration = 0,

        [UsedImplicitly, PersistableEnumValue(1)]
        Military,

        [UsedImplicitly, PersistableEnumValue(2)]
        Diplomacy,

        [UsedImplicitly, PersistableEnumValue(3)]
        Security,

        [UsedImplicitly, PersistableEnumValue(4)]
        Technology
    }
}
