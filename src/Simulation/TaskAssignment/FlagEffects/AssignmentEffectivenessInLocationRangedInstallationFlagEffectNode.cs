/*
 * The installation version of the ranged effectiveness node. It uses the same assignment-type
 * selector and range children, but also exposes Range, RangeAppliesTo and Icon as properties
 * computed from those children. Their setters discard any value. GetConfig names the config
 * through GetConfigName and builds its reason text from a parameter string plus the installation
 * name. Get looks the effect up under that same config name, so the two methods must keep using
 * the same name.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments;
using Telmetra.StarDynasties.Engine.Simulation.MurderSys;
using Telmetra.StarDynasties.Engine.Simulation.HealthSys;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using System;
using Telmetra.StarDynasties.Engine.Simulation.Morality.FrameForCrime;
using Telmetra.StarDynasties.Engine.Simulation.Military.Assignments;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects {
    class AssignmentEffectivenessInLocationRangedInstallationFlagEffectNode : SimpleInstallationFlagEffectWithAmountNode<EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect, EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect.EffectConfig> {
        private AssignmentTypeSelection AssignmentType;
        private StoryNumberNode RangeNode;

        /// <summary>
        /// Range is recomputed from RangeNode on every read, rounded the same way as in GetConfig.
        /// The empty setter means values assigned through the base type are ignored.
        /// </summary>
        public override int Range {
            get {
                return (int)Math.Round(RangeNode.GetValue());
            }
            protected set {
            }
        }

        public override RangeApplication RangeAppliesTo {
            get {
                var t = AssignmentType.GetAssignmentType();
                // Exactly these eleven assignment types apply the range to every system; any other
                // selected type gets AlliesOnly. The test is exact type equality, so a subclass of
                // a listed type falls through to AlliesOnly.
                if (t == typeof(RebuildColonyAssignment) || t == typeof(ImproveAttackAssignment) || t == typeof(CreateUnrestAssignment) || t == typeof(ImproveRelationsAssignment) || 
                    t == typeof(FrameForCrimeAssignment) || t == typeof(CreateOwningClaimAssignment) || t == typeof(ProtectAssignment) || t == typeof(AssassinateAssignment) || 
                    t == typeof(SpyNetworkAssignment) || t == typeof(MedicalCareAssignment) || t == typeof(TrainAssignment)) {
                    return RangeApplication.All;
                }
                else {
                    return RangeApplication.AlliesOnly;
                }
            }
            protected set { }
        }

        public override IImage Icon {
            get {
                // The icon follows whatever assignment type is selected at the moment of reading;
                // it is not cached.
                return Game.Domains.Get<AssignmentDom>().GetIcon(this.AssignmentType.GetAssignmentType());
            }
            protected set {
            }
        }

        public AssignmentEffectivenessInLocationRangedInstallationFlagEffectNode() : base(ModifierType.SimpleModifier) {
            AddFixedChild(AssignmentType = new AssignmentTypeSelection());
            AddFixedChild(RangeNode = new StoryNumberNode("Range", 4, 0, 100));
            IsRanged = true;
        }


        protected override EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount) {
            // The reasonDescriptionScript argument is not used here. The reason text is the
            // parameter string, one space, and then the installation name. The node is built with
            // SimpleModifier, while the star-system node uses PercentageModifier.
            return new EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect.EffectConfig(GetConfigName(), Parameters.GetString("RangedInstallation.FlagReason",true)  + " " + GetInstallationName(), amount
                , (int)Math.Round(RangeNode.GetValue()), AssignmentType.GetAssignmentType());
        }

        public override IFlagEffect Get(StarSystem starSystem) {
            return EffectivenessOfAssignmentTypeInTargetLocationRangedFlagEffect.Get(Game, GetConfigName(), starSystem);
        }
    }
}
