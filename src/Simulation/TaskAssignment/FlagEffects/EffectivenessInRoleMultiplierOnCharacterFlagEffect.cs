/*
 * Adds a percentage to effectiveness for the assignment a character holds, but only when that
 * character is the assignee and the assignment's related skill is the configured house role.
 * Static Get overloads take a pooled instance and bind it to the game, a config (by name or
 * object) and the character. CalculateMultiplier calls PrepConfig, then returns the amount as a
 * fraction and, if asked, writes a rounded, colour-coded line with the parsed reason into the
 * working text. The node class is the editor-side builder: it keeps a role selector, turns its
 * choice into an EffectConfig, and creates effects by its text key.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects
{
    internal class EffectivenessInRoleMultiplierOnCharacterFlagEffect : SimpleFlagEffect<Character, EffectivenessInRoleMultiplierOnCharacterFlagEffect.EffectConfig>, IEffectivenessMultiplierFlagEffect
    {
        public static EffectivenessInRoleMultiplierOnCharacterFlagEffect Get(Game game, string configName, Character character)
        {
            // The instance comes from DisposablePooledObject.Get, with a constructor lambda. Its
            // game, config and character come from the initialize call below.
            EffectivenessInRoleMultiplierOnCharacterFlagEffect effect = DisposablePooledObject.Get(() => new EffectivenessInRoleMultiplierOnCharacterFlagEffect());
            effect.InitializeSimpleFlagEffect(game, configName, character);
            return effect;
        }

        /// <summary>
        /// Same as the named overload, but for a config object the caller already holds.
        /// </summary>
        public static EffectivenessInRoleMultiplierOnCharacterFlagEffect Get(Game game, EffectConfig config, Character character)
        {
            EffectivenessInRoleMultiplierOnCharacterFlagEffect effect = DisposablePooledObject.Get(() => new EffectivenessInRoleMultiplierOnCharacterFlagEffect());
            effect.InitializeSimpleFlagEffect(game, config, character);
            return effect;
        }

        /// <summary>
        /// Protected, so outside code goes through Get. The pool lambda can still call it because
        /// it lies inside the class.
        /// </summary>
        protected EffectivenessInRoleMultiplierOnCharacterFlagEffect()
        {
        }

        /// <summary>
        /// Returns a value to add, not to multiply by. Amount 25 gives 0.25 and -10 gives -0.1. The
        /// result is 0 when the assignee is not this flag's character, when the related skill
        /// differs from Role, or when Amount is zero.
        /// </summary>
        float IEffectivenessMultiplierFlagEffect.CalculateMultiplier(Assignment assignment, Character character, bool isAtLocation, 
            LazyText working, string tabulation)
        {
            float mult = 0;

            // Config is read only after PrepConfig has run.
            PrepConfig();
            if (assignment.Assignee == Entity && assignment.RelatedSkill == Config.Role && Config.Amount != 0.0f)
            {
                mult += Config.Amount / 100f;

                if (working != null)
                {
                    // Only the shown figure is rounded. An amount of 12.6 displays as 13% while
                    // the returned fraction stays 0.126.
                    working.Append(System.Environment.NewLine + tabulation).AppendColorCodedSigned((float)System.Math.Round(Config.Amount), 0, "%").Append(" ");

                    // The pooled dictionary is handed back when the using block ends, after the
                    // reason text has been parsed.
                    using (PooledDictionary<string, object> dictionary = PooledDictionary<string, object>.Get())
                    {
                        // Fills the parameters that the reason script can reference, first from
                        // the effect itself and then from its config.
                        Populate(dictionary);
                        Config.Populate(dictionary);
                        Game.ParsingManager.AppendParsedText(Config.ReasonScript, dictionary, working);
                    }
                }
            }

            return mult;
        }

        public class EffectConfig : SimpleFlagEffectConfigWithAmount
        {
            public HouseRole Role { get; private set; }

            /// <summary>
            /// The role goes into the description through string concatenation. {Amount} stays a
            /// placeholder for later parsing.
            /// </summary>
            public EffectConfig(string configName, string reasonScript, float amount, HouseRole role)
                : base(configName, "<av>{Amount}%</av> to Effectiveness in " + role + " assignments", reasonScript, amount)
            {
                Role = role;
            }

            public override void Populate(System.Collections.Generic.Dictionary<string, object> textDictionary)
            {
                base.Populate(textDictionary);
                // Makes the role available to scripts as {Role}.
                textDictionary["Role"] = Role;
            }
        }
    }

    [UseReadableName("Effectiveness In Related Assignments")]
    internal class EffectivenessInRoleMultiplierOnCharacterFlagEffectNode : SimpleFlagEffectWithAmountNode<Character, EffectivenessInRoleMultiplierOnCharacterFlagEffect, EffectivenessInRoleMultiplierOnCharacterFlagEffect.EffectConfig>
    {
        private StoryEnumSelectionNode<HouseRole> RoleSelector;

        public EffectivenessInRoleMultiplierOnCharacterFlagEffectNode()
            : base(0.0f, -100f, 100f, ModifierType.PercentageModifier)
        {
            AddFixedChild(RoleSelector = new StoryEnumSelectionNode<HouseRole>());
        }

        protected override EffectivenessInRoleMultiplierOnCharacterFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            // The role is read from the selector when the config is built, so later changes to the
            // selector do not alter an existing config.
            return new EffectivenessInRoleMultiplierOnCharacterFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount, RoleSelector.GetSelectedItem());
        }

        public override IFlagEffect Get(Character character)
        {
            // The effect is looked up by TextKey, so it uses whatever config is registered under
            // that name.
            return EffectivenessInRoleMultiplierOnCharacterFlagEffect.Get(Game, TextKey, character);
        }
    }

}
