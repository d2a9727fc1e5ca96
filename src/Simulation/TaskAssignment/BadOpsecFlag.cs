/*
 * Defines a house flag that lowers its house's effectiveness by 15% in Security assignments and by
 * 10% in Military assignments. The static constructor builds the flag config and the two
 * role-multiplier effect configs once, and registers both effect configs in Parameters under their
 * ConfigName. Get then takes a pooled instance, initializes it for the given game and house, and
 * attaches one effect per config, each bound to that same house.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
    internal class BadOpsecFlag : HouseFlagBase, IAutomaticallyInitializedType
    {
        private static readonly Flags.EntityFlagBase.Config BadOpsecFlagConfig;
        private static readonly EffectivenessInRoleMultiplierOnHouseFlagEffect.EffectConfig SecurityEffectConfig;
        private static readonly EffectivenessInRoleMultiplierOnHouseFlagEffect.EffectConfig MilitaryEffectConfig;

        static BadOpsecFlag()
        {
            BadOpsecFlagConfig = new Flags.EntityFlagBase.Config("Effectiveness.BadOpsecFlag", null, null, "Effectiveness.BadOpsec.Description", "Lack of Discipline", new SimpleImageRef("assignment_fabricatecrime", ColorLibrary.Red3), 2000, false, true);
            // An amount of -15 reaches CalculateMultiplier as -15 / 100 = -0.15 for a Security
            // assignment of the flag's house and as 0 for assignments in other roles.
            SecurityEffectConfig = new EffectivenessInRoleMultiplierOnHouseFlagEffect.EffectConfig("LackOfDiplomacySecurityPenalty", "Lack of Discipline", -15f, HouseRole.Security);
            MilitaryEffectConfig = new EffectivenessInRoleMultiplierOnHouseFlagEffect.EffectConfig("LackOfDiplomacyMilitaryPenalty", "Lack of Discipline", -10f, HouseRole.Military);
            Parameters.Add(SecurityEffectConfig.ConfigName, SecurityEffectConfig);
            Parameters.Add(MilitaryEffectConfig.ConfigName, MilitaryEffectConfig);
        }

        public static BadOpsecFlag Get(Game game, House house)
        {
            // Instances come from the pool, and the lambda builds a new one only when none can be
            // reused. The private constructor leaves Get as the only way to obtain a flag, so
            // every flag is initialized and has its effects attached.
            BadOpsecFlag flag = DisposablePooledObject.Get<BadOpsecFlag>(() => new BadOpsecFlag());
            flag.InitializeEffectivenessFlag(game, house);
            flag.AddFlagEffect(EffectivenessInRoleMultiplierOnHouseFlagEffect.Get(game, SecurityEffectConfig, house));
            flag.AddFlagEffect(EffectivenessInRoleMultiplierOnHouseFlagEffect.Get(game, MilitaryEffectConfig, house));
            return flag;
        }

        protected override EntityFlagBase.Config FlagConfig
        {
            get { return BadOpsecFlagConfig; }
        }

        private BadOpsecFlag() { }
    }
}
