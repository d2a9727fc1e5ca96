/*
 * Defines a house flag whose single effect raises its house's effectiveness in Military
 * assignments by 15%. The static constructor builds the flag config and the effect config once and
 * registers the effect config in Parameters under its ConfigName. Get hands out a pooled flag that
 * is initialized for the given game and house and has that one effect attached.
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
    internal class CyberdyneFlag : HouseFlagBase, IAutomaticallyInitializedType
    {
        private static readonly Flags.EntityFlagBase.Config CyberdyneFlagConfig;
        private static readonly EffectivenessInRoleMultiplierOnHouseFlagEffect.EffectConfig EffectConfig;

        static CyberdyneFlag()
        {
            CyberdyneFlagConfig = new Flags.EntityFlagBase.Config("Effectiveness.CyberdyneFlag", null, null, "Effectiveness.CyberdyneFlag.Description", "Cyberdyne Systems 4800", new SimpleImageRef("military", ColorLibrary.MilitaryColor), 2000, false, true);
            // An amount of 15 becomes 15 / 100 = 0.15 in CalculateMultiplier, but only for
            // Military assignments of the flag's own house.
            EffectConfig = new EffectivenessInRoleMultiplierOnHouseFlagEffect.EffectConfig("CyberdyneSystemsBonus", "Cyberdyne Systems 4800", 15f, HouseRole.Military);
            Parameters.Add(EffectConfig.ConfigName, EffectConfig);
        }

        public static CyberdyneFlag Get(Game game, House house)
        {
            // Pooled instance, and the factory lambda runs only when a new object is needed. The
            // private constructor keeps creation behind Get.
            CyberdyneFlag cyberdyneFlag = DisposablePooledObject.Get<CyberdyneFlag>(() => new CyberdyneFlag());
            cyberdyneFlag.InitializeEffectivenessFlag(game, house);
            cyberdyneFlag.AddFlagEffect(EffectivenessInRoleMultiplierOnHouseFlagEffect.Get(game, EffectConfig, house));
            return cyberdyneFlag;
        }

        protected override Flags.EntityFlagBase.Config FlagConfig
        {
            get { return CyberdyneFlagConfig; }
        }

        private CyberdyneFlag() { }
    }
}
