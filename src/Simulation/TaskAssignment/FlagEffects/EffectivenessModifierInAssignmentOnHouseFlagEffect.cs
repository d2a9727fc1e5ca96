/*
 * Adds a percentage to the effectiveness of one kind of assignment, but only for assignments that
 * belong to the house carrying the flag. Pooled instances are obtained through the static Get
 * overloads and bound to the game, a config (by name or object) and the house. CalculateMultiplier
 * calls PrepConfig first. It then returns the configured amount as a fraction when the
 * assignment's house matches, the amount is non-zero and the assignment's runtime type equals the
 * configured type. When working text is supplied, it also appends a rounded, colour-coded
 * explanation. The node class gathers the amount and an assignment type in the editor, builds the
 * EffectConfig, and creates effects by its text key.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.FlagEffects
{
    internal class EffectivenessModifierInAssignmentOnHouseFlagEffect : SimpleFlagEffect<House, EffectivenessModifierInAssignmentOnHouseFlagEffect.EffectConfig>,
        IEffectivenessMultiplierFlagEffect
    {
        public static EffectivenessModifierInAssignmentOnHouseFlagEffect Get(Game game, string configName, House house)
        {
            // Takes a pooled instance and binds it to the game, the named config and the house
            // before returning it.
            EffectivenessModifierInAssignmentOnHouseFlagEffect effect = DisposablePooledObject.Get(() => new EffectivenessModifierInAssignmentOnHouseFlagEffect());
            effect.InitializeSimpleFlagEffect(game, configName, house);
            return effect;
        }

        /// <summary>
        /// Same as the named overload, for a config object the caller already holds.
        /// </summary>
        public static EffectivenessModifierInAssignmentOnHouseFlagEffect Get(Game game, EffectConfig config, House house)
        {
            EffectivenessModifierInAssignmentOnHouseFlagEffect effect = DisposablePooledObject.Get(() => new EffectivenessModifierInAssignmentOnHouseFlagEffect());
            effect.InitializeSimpleFlagEffect(game, config, house);
            return effect;
        }

        protected EffectivenessModifierInAssignmentOnHouseFlagEffect()
        {
        }

        /// <summary>
        /// Returns a value to add. For example, Amount 30 on a matching assignment gives 0.3.
        /// </summary>
        float IEffectivenessMultiplierFlagEffect.CalculateMultiplier(Assignment assignment, Character character, bool isAtLocation, 
            LazyText working, string tabulation)
        {
            float mult = 0;

            PrepConfig();
            // The type test uses GetType() ==, which is exact. An assignment whose class derives
            // from AssignmentType does not match.
            if (assignment.House == Entity && Config.Amount != 0.0f && assignment.GetType() == Config.AssignmentType)
            {
                mult += Config.Amount / 100f;

                if (working != null)
                {
                    // Only the displayed percentage is rounded to a whole number. The returned
                    // fraction keeps the exact amount.
                    working.Append(System.Environment.NewLine + tabulation).AppendColorCodedSigned((float)System.Math.Round(Config.Amount), 0, "%").Append(" ");

                    // The dictionary is pooled and released at the end of the using block.
                    using (PooledDictionary<string, object> dictionary = PooledDictionary<string, object>.Get())
                    {
                        // Gathers the parameters that the reason script can reference, from the
                        // effect and then from its config.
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
            /// <summary>
            /// Compared against the assignment's runtime type in CalculateMultiplier.
            /// </summary>
            public readonly Type AssignmentType;

            public EffectConfig(string configName, string reasonScript, float amount, Type assignmentType)
                : base(configName, "<av>{Amount}%</av> to {Assignment} task Effectiveness", reasonScript, amount)
            {
                AssignmentType = assignmentType;
            }

            public override void Populate(Game game, System.Collections.Generic.Dictionary<string, object> textDictionary)
            {
                base.Populate(game, textDictionary);
                // Turns the stored Type into a display name through the AssignmentDom domain, so
                // the text shows that name rather than the type.
                textDictionary["Assignment"] = game.Domains.Get<AssignmentDom>().GetName(AssignmentType);
            }
        }
    }

    [UseReadableName("Effectiveness In Specific Assignments")]
    internal class EffectivenessModifierInAssignmentOnHouseFlagEffectNode : SimpleFlagEffectWithAmountNode<House, EffectivenessModifierInAssignmentOnHouseFlagEffect, EffectivenessModifierInAssignmentOnHouseFlagEffect.EffectConfig>
    {
        /// <summary>
        /// Supplies the assignment type when the config is built.
        /// </summary>
        readonly AssignmentTypeSelection TypeSelector;

        public EffectivenessModifierInAssignmentOnHouseFlagEffectNode()
            : base(0.0f, -100f, 100f, ModifierType.PercentageModifier)
        {
            AddFixedChild(TypeSelector = new AssignmentTypeSelection());
        }
        
        protected override EffectivenessModifierInAssignmentOnHouseFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new EffectivenessModifierInAssignmentOnHouseFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount, TypeSelector.GetAssignmentType());
        }

        public override IFlagEffect Get(House house)
        {
            // The effect is looked up by TextKey, so the config registered under that name decides
            // its behaviour.
            return EffectivenessModifierInAssignmentOnHouseFlagEffect.Get(Game, TextKey, house);
        }
    }
    

}
