/*
 * Abstract editor node that builds three fixed children, an amount, a reason text and a range, for
 * a flag effect spread over nearby star systems. On load it turns their current values into a
 * TConfig from the subclass's GetConfig and registers it under the node's text key. The
 * ModifierType passed to the constructor picks only the amount's label and help text. The amount's
 * serialized identifier is always "Amount", with all four labels added as aliases, so data saved
 * under any of those labels still finds this child.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags.Creator
{
    /// <summary>
    /// Node for adding and removing a flag effect from nearby systems,
    /// which has a specified amount
    /// </summary>
    internal abstract class SimpleRangedFlagEffectWithAmountNode<TFlagEffect, TConfig> : FlagEffectNode<StarSystem>
        where TFlagEffect : SimpleFlagEffect<StarSystem, TConfig>
        where TConfig : SimpleFlagEffectConfigWithAmount, ISimpleRangedFlagEffectConfig
    {
        /// <summary>
        /// Label per modifier type; the constructor indexes both tables with its modifierType, so a
        /// type missing here would throw KeyNotFoundException during construction.
        /// </summary>
        private static Dictionary<ModifierType, string> LabelName = new Dictionary<ModifierType, string>
        {
            {ModifierType.SimpleModifier, "Amount (Modifier)"},
            {ModifierType.SimpleMultiplier, "Amount (Multiplier)"},
            {ModifierType.PercentageModifier, "Percentage (Modifier)"},
            {ModifierType.PercentageMultiplier, "Percentage (Multiplier)"}
        };

        /// <summary>
        /// Help text per modifier type, keyed the same way as LabelName.
        /// </summary>
        private static Dictionary<ModifierType, string> LabelHelpInfo = new Dictionary<ModifierType, string>
        {
            {ModifierType.SimpleModifier, @"Amount is added to the base value"},
            {ModifierType.SimpleMultiplier, @"The base value is multiplied by Amount"},
            {ModifierType.PercentageModifier, @"The given percentage of the base value is added to the base value"},
            {ModifierType.PercentageMultiplier, @"The base value is multiplied by the given percentage"}
        };

        /// <summary>
        /// Subclasses build the concrete config from the reason script, the amount and the range
        /// already rounded to an integer.
        /// </summary>
        protected abstract TConfig GetConfig(string reasonDescriptionScript, float amount, int range);
        protected StoryNumberNode Amount { get; private set; }
        protected StoryStringNode ReasonDescriptionScript { get; private set; }
        protected StoryNumberNode Range { get; private set; }

        public SimpleRangedFlagEffectWithAmountNode(float defaultValue, float minValue, float maxValue, ModifierType modifierType = ModifierType.SimpleModifier)
        {
            // Serializes this node under the name of the flag effect type it configures.
            Serialization.TextKeyName = typeof(TFlagEffect).Name;
            AddFixedChild(Amount = new StoryNumberNode(
                LabelName[modifierType],
                LabelHelpInfo[modifierType],
                defaultValue, minValue, maxValue));

            // The identifier stays fixed whatever label is shown, so changing the modifier type
            // does not change how the amount is stored.
            Amount.Serialization.IdentifierName = "Amount";
            // Each label is registered as an alias, so attributes written under an old or
            // different label map back to Amount.
            Amount.Serialization.AddAttributeIdentifierNameAlias(LabelName[ModifierType.SimpleModifier], false);
            Amount.Serialization.AddAttributeIdentifierNameAlias(LabelName[ModifierType.SimpleMultiplier], false);
            Amount.Serialization.AddAttributeIdentifierNameAlias(LabelName[ModifierType.PercentageModifier], false);
            Amount.Serialization.AddAttributeIdentifierNameAlias(LabelName[ModifierType.PercentageMultiplier], false);

            AddFixedChild(ReasonDescriptionScript = new StoryStringNode(
                StringPropertySize.Small,
                false,
                null,
                "Reason",
                "Have access to {StarSystem}, {Amount}, and {Range} for context"));

            // The reason is stored as a text attribute rather than in the default serialization
            // mode.
            ReasonDescriptionScript.Serialization.Mode = SerializationMode.TextAttribute;

            // Range defaults to 4 and is limited to 0 to 100.
            AddFixedChild(Range = new StoryNumberNode(
                "Range",
                4, 0, 100));
        }

        /// <summary>
        /// Uses a default amount of 0 with limits -100 to 100, keeping only the caller's modifier
        /// type.
        /// </summary>
        public SimpleRangedFlagEffectWithAmountNode(ModifierType modifierType) : this(0, -100, 100, modifierType)
        {
            // blank ctor
        }
        public SimpleRangedFlagEffectWithAmountNode() : this(0, -100, 100, ModifierType.SimpleModifier)
        {
            // blank ctor
        }

        protected override void OnLoad(Telmetra.StarDynasties.Engine.Creator.CreatorPack creatorPack)
        {
            // The base load runs before the config is read from the children.
            base.OnLoad(creatorPack);
            // The range is rounded with System.Math.Round, which rounds halves to even: 2.5 gives
            // 2 and 3.5 gives 4.
            creatorPack.SetConfig(TextKey,
                 GetConfig(
                    ReasonDescriptionScript.GetValue(),
                    Amount.GetValue(),
                    (int)System.Math.Round(Range.GetValue())));
        }
    }
}
