/*
 * Provides a flag effect that adds a percentage to a house's effectiveness only in assignments
 * whose related skill matches one role, plus the story-editor node that builds it. Either Get
 * overload takes a pooled instance and initializes it from a config object or from a config name,
 * binding the house as its Entity. CalculateMultiplier turns the amount into a fraction and can
 * write an explanatory line into a working text. EffectConfig carries the role and passes it to
 * text templates.
 */
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{


    internal class EffectivenessInRoleMultiplierOnHouseFlagEffect : SimpleFlagEffect<House, EffectivenessInRoleMultiplierOnHouseFlagEffect.EffectConfig>, IEffectivenessMultiplierFlagEffect
    {
        public static EffectivenessInRoleMultiplierOnHouseFlagEffect Get(Game game, string configName, House house)
        {
            EffectivenessInRoleMultiplierOnHouseFlagEffect effect = Memory.DisposablePooledObject.Get<EffectivenessInRoleMultiplierOnHouseFlagEffect>(() => new EffectivenessInRoleMultiplierOnHouseFlagEffect());
            effect.InitializeSimpleFlagEffect(game, configName, house);
            return effect;
        }

        public static EffectivenessInRoleMultiplierOnHouseFlagEffect Get(Game game, EffectivenessInRoleMultiplierOnHouseFlagEffect.EffectConfig config, House house)
        {
            EffectivenessInRoleMultiplierOnHouseFlagEffect effect = Memory.DisposablePooledObject.Get<EffectivenessInRoleMultiplierOnHouseFlagEffect>(() => new EffectivenessInRoleMultiplierOnHouseFlagEffect());
            effect.InitializeSimpleFlagEffect(game, config, house);
            return effect;
        }

        protected EffectivenessInRoleMultiplierOnHouseFlagEffect() { }

        /// <summary>
        /// Returns a fraction to be added, not a factor. It is 0 when the assignment belongs to
        /// another house, when its related skill is a different role, or when the amount is 0.
        /// Config is read only after PrepConfig has run. For example, an amount of -15 on Security
        /// gives -0.15 for a Security assignment of the same house and 0 for a Military one.
        /// </summary>
        float IEffectivenessMultiplierFlagEffect.CalculateMultiplier(Assignment assignment, Character character, bool isAtLocation, Text.LazyText working, string tabulation)
        {
            float multiplier = 0.0f;

            PrepConfig();

            if (assignment.House == Entity && assignment.RelatedSkill == Config.Role && Config.Amount != 0.0f)
            {
                multiplier += Config.Amount / 100f;     
                
                // The explanation is built only when a working text is passed in. The line shows
                // the amount rounded to a signed whole percent, such as -15%, followed by the
                // parsed reason script.
                if (working != null)
                {
                    working.Append(Environment.NewLine + tabulation).AppendColorCodedSigned((int)Math.Round(Config.Amount), 0, "%").Append(" ");
                    // The pooled dictionary is released when the using block ends. Both the
                    // effect's values and the config's values go into it before the reason script
                    // is parsed.
                    using (var textDictionary = PooledDictionary<string, object>.Get())
                    {
                        Populate(textDictionary);
                        Config.Populate(textDictionary);
                        Game.ParsingManager.AppendParsedText(Config.ReasonScript, textDictionary, working);
                    }                    
                }
            }

            return multiplier;
        }

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            public Engine.Simulation.Roles.HouseRole Role { get; private set; }

            /// <summary>
            /// The description template embeds the role's name, so a Military config reads as a
            /// change to Effectiveness in Military assignments.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount, Engine.Simulation.Roles.HouseRole role) : base(configName, "<av>{Amount}%</av> to Effectiveness in " + role.ToString() + " assignments", reasonScript, amount)
            {
                this.Role = role;
            }

            public override void Populate(Dictionary<string, object> textDictionary)
            {
                base.Populate(textDictionary);
                // Exposes the role as Role to every script parsed with this dictionary.
                textDictionary["Role"] = this.Role;
            }
        }
    }

    [UseReadableName("Effectiveness In Related Assignments (Members)")]
    internal class EffectivenessInRoleMultiplierOnHouseFlagEffectNode : SimpleFlagEffectWithAmountNode<House, EffectivenessInRoleMultiplierOnHouseFlagEffect, EffectivenessInRoleMultiplierOnHouseFlagEffect.EffectConfig>
    {
        StoryEnumSelectionNode<Engine.Simulation.Roles.HouseRole> RoleSelector;
        public EffectivenessInRoleMultiplierOnHouseFlagEffectNode() : base(0, -100, 100, ModifierType.PercentageModifier)
        {
            AddFixedChild(RoleSelector = new StoryEnumSelectionNode<Engine.Simulation.Roles.HouseRole>());
        }

        protected override EffectivenessInRoleMultiplierOnHouseFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            // Builds the config from the node's TextKey and whichever role the enum selector holds
            // at that moment.
            return new EffectivenessInRoleMultiplierOnHouseFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount, RoleSelector.GetSelectedItem());
        }

        public override IFlagEffect Get(House house)
        {
            // Uses the name overload, so the effect is looked up by TextKey instead of receiving a
            // config object.
            return EffectivenessInRoleMultiplierOnHouseFlagEffect.Get(Game, TextKey, house);
        }
    }
}
