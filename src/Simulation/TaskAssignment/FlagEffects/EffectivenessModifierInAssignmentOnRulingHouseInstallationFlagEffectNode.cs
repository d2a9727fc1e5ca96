/*
 * The installation version of the ruling-house effectiveness node. It names its config through
 * GetConfigName and uses only the installation name as the reason text. Its icon follows the
 * selected assignment type.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects {
    class EffectivenessModifierInAssignmentOnRulingHouseInstallationFlagEffectNode : SimpleInstallationFlagEffectWithAmountNode<EffectivenessModifierInAssignmentOnRulingHouseFlagEffect, EffectivenessModifierInAssignmentOnRulingHouseFlagEffect.EffectConfig> {
        private AssignmentTypeSelection AssignmentType;

        public override IImage Icon {
            get {
                // The icon is looked up again on every read, and the empty setter discards any
                // assigned value.
                return Game.Domains.Get<AssignmentDom>().GetIcon(this.AssignmentType.GetAssignmentType());
            }
            protected set {
            }
        }

        public EffectivenessModifierInAssignmentOnRulingHouseInstallationFlagEffectNode() : base(ModifierType.SimpleModifier) {
            AddFixedChild(AssignmentType = new AssignmentTypeSelection());
        }


        protected override EffectivenessModifierInAssignmentOnRulingHouseFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount) {
            // The reasonDescriptionScript argument is ignored. The reason is just the installation
            // name, with no parameter-string prefix, which differs from the ranged installation
            // node.
            return new EffectivenessModifierInAssignmentOnRulingHouseFlagEffect.EffectConfig(GetConfigName(), GetInstallationName(), amount, AssignmentType.GetAssignmentType());
        }

        public override IFlagEffect Get(StarSystem starSystem) {
            // Get must use the same GetConfigName value as GetConfig, or it will find a different
            // config.
            return EffectivenessModifierInAssignmentOnRulingHouseFlagEffect.Get(Game, GetConfigName(), starSystem);
        }
    }
}
