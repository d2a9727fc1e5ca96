/*
 * Defines a house flag whose single effect raises its house's effectiveness in Diplomacy
 * assignments by 15%. The static constructor builds the flag config and the effect config once and
 * registers the effect config in Parameters under its ConfigName. Get returns a pooled flag that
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
    internal class DiplomatsFlag : HouseFlagBase, IAutomaticallyInitializedType
    {
        private static readonly Flags.EntityFlagBase.Config DiplomantsFlagConfig;
        private static readonly EffectivenessInRoleMultiplierOnHouseFlagEffect.EffectConfig EffectConfig;

        static DiplomatsFlag()
        {
            DiplomantsFlagConfig = new Flags.EntityFlagBase.Config("Effectiveness.DiplomatsFlag", null, null, "Effectiveness.DiplomatsFlag.Description", "Diplomacy in the Blood", new SimpleImageRef("diplomacy", ColorLibrary.DiplomacyColor), 2000, false, true);
            // An amount of 15 becomes 0.15 in CalculateMultiplier for Diplomacy assignments of the
            // same house, and 0 for any other role.
            EffectConfig = new EffectivenessInRoleMultiplierOnHouseFlagEffect.EffectConfig("UNDiplomacyBonus", "Diplomacy in the Blood", 15f, HouseRole.Diplomacy);
            Parameters.Add(EffectConfig.ConfigName, EffectConfig);
        }

        public static DiplomatsFlag Get(Game game, House house)
        {
            // Pooled instance, and the lambda builds a new one only when none can be reused. The
            // private constructor routes all creation through Get.
            DiplomatsFlag diplomantsFlag = DisposablePooledObject.Get<DiplomatsFlag>(() => new DiplomatsFlag());
            diplomantsFlag.InitializeEffectivenessFlag(game, house);
            diplomantsFlag.AddFlagEffect(EffectivenessInRoleMultiplierOnHouseFlagEffect.Get(game, EffectConfig, house));
            return diplomantsFlag;
        }

        protected override EntityFlagBase.Config FlagConfig
        {
            get { return DiplomantsFlagConfig; }
        }

        private DiplomatsFlag() { }
    }
}
