/*
 * Three generic bases for installation effects backed by simple flag effects: one with no
 * settings, one with an editable Amount, and one with Amount plus a Range that also marks the node
 * as ranged. On load, each base asks its subclass for a config built from the node values and the
 * installation's name. It registers that config in the creator pack under the key from
 * GetConfigName. Short descriptions cast Get's result to the concrete effect type and dispose it
 * after reading the text, so a subclass's Get must return a TFlagEffect.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator
{
    internal abstract class SimpleInstallationFlagEffectNode<TFlagEffect, TConfig> : InstallationFlagEffectNode where TConfig : SimpleFlagEffectConfig where TFlagEffect : SimpleFlagEffect<StarSystem, TConfig>
    {
        protected SimpleInstallationFlagEffectNode()
        {
        }

        /// <summary>
        /// Subclasses build the effect config from the reason text, which OnLoad supplies as the
        /// owning installation's name.
        /// </summary>
        protected abstract TConfig GetConfig(string reasonDescriptionScript);

        public override LazyText GetShortDescription(StarSystem starSystem)
        {
            // If Get returns an effect of any other type, this cast throws InvalidCastException.
            using(TFlagEffect flagEffect = (TFlagEffect)Get(starSystem))
            {
                return flagEffect.GetShortDescription();
            }
        }

        protected override void OnLoad(CreatorPack creatorPack)
        {
            base.OnLoad(creatorPack);
            // The config is registered under the blueprint ID plus the effect index, for example
            // "Mine.0" for the first effect.
            creatorPack.SetConfig(GetConfigName(), GetConfig(GetInstallationName()));
        }
    }

    internal abstract class SimpleInstallationFlagEffectWithAmountNode<TFlagEffect, TConfig> : InstallationFlagEffectNode where TConfig : SimpleFlagEffectConfigWithAmount where TFlagEffect : SimpleFlagEffect<StarSystem, TConfig>
    {
        protected abstract TConfig GetConfig(string reasonDescriptionScript, float amount);

        protected StoryNumberNode Amount { get; private set; }

        /// <summary>
        /// Label text and help text for the Amount node, keyed by modifier type. A ModifierType
        /// outside these four keys throws KeyNotFoundException in the constructor.
        /// </summary>
        private static Dictionary<ModifierType, string> LabelName = new Dictionary<ModifierType, string>() { { ModifierType.SimpleModifier, "Amount (Modifier)" }, { ModifierType.SimpleMultiplier, "Amount (Multiplier)" }, { ModifierType.PercentageModifier, "Percentage (Modifier)" }, { ModifierType.PercentageMultiplier, "Percentage (Multiplier)" } };
        private static Dictionary<ModifierType, string> LabelHelpInfo = new Dictionary<ModifierType, string>() { { ModifierType.SimpleModifier, "Amount is added to the base value" }, { ModifierType.SimpleMultiplier, "The base value is multiplied by Amount" }, { ModifierType.PercentageModifier, "The given percentage of the base value is added to the base value" }, { ModifierType.PercentageMultiplier, "The base value is multiplied by the given percentage" } };

        public SimpleInstallationFlagEffectWithAmountNode(float defaultValue, float minValue, float maxValue, ModifierType modifierType = ModifierType.SimpleModifier)
        {
            AddFixedChild(Amount = new StoryNumberNode(LabelName[modifierType], LabelHelpInfo[modifierType], defaultValue, minValue, maxValue));
            // The serialized identifier is fixed to "Amount", so saved data keeps the same name
            // whichever label the modifier type selects.
            Amount.Serialization.IdentifierName = "Amount";
        }

        /// <summary>
        /// With these defaults, Amount starts at 0 and may range from -100 to 100.
        /// </summary>
        public SimpleInstallationFlagEffectWithAmountNode(ModifierType modifierType) : this(0.0f, -100.0f, 100.0f, modifierType)
        {
        }

        public SimpleInstallationFlagEffectWithAmountNode() : this(0.0f, -100.0f, 100.0f, ModifierType.SimpleModifier)
        {
        }

        public override LazyText GetShortDescription(StarSystem starSystem)
        {
            using (TFlagEffect flagEffect = (TFlagEffect)Get(starSystem))
            {
                return flagEffect.GetShortDescription();
            }
        }

        protected override void OnLoad(CreatorPack creatorPack)
        {
            base.OnLoad(creatorPack);
            // The amount is read from the node when OnLoad runs, so the registered config holds
            // the value present at load time.
            creatorPack.SetConfig(GetConfigName(), GetConfig(GetInstallationName(), Amount.GetValue()));
        }
    }

    internal abstract class SimpleRangedInstallationFlagEffectWithAmountNode<TFlagEffect, TConfig> : InstallationFlagEffectNode where TConfig : SimpleFlagEffectConfigWithAmount, ISimpleRangedFlagEffectConfig where TFlagEffect : SimpleFlagEffect<StarSystem, TConfig>
    {
        protected abstract TConfig GetConfig(string reasonDescriptionScript, float amount, int range);

        /// <summary>
        /// Range is RangeNode's value rounded to a whole number. For example, 4.0 gives 4 and 2.5
        /// gives 2, because Math.Round rounds halves to even. The setter ignores assignments.
        /// </summary>
        public override int Range
        {
            get
            {
                return (int)Math.Round(RangeNode.GetValue());
            }
            protected set
            {
            }
        }

        protected StoryNumberNode Amount { get; private set; }
        protected StoryNumberNode RangeNode { get; private set; }

        private static Dictionary<ModifierType, string> LabelName = new Dictionary<ModifierType, string>() { { ModifierType.SimpleModifier, "Amount (Modifier)" }, { ModifierType.SimpleMultiplier, "Amount (Multiplier)" }, { ModifierType.PercentageModifier, "Percentage (Modifier)" }, { ModifierType.PercentageMultiplier, "Percentage (Multiplier)" } };
        private static Dictionary<ModifierType, string> LabelHelpInfo = new Dictionary<ModifierType, string>() { { ModifierType.SimpleModifier, "Amount is added to the base value" }, { ModifierType.SimpleMultiplier, "The base value is multiplied by Amount" }, { ModifierType.PercentageModifier, "The given percentage of the base value is added to the base value" }, { ModifierType.PercentageMultiplier, "The base value is multiplied by the given percentage" } };

        public SimpleRangedInstallationFlagEffectWithAmountNode(float defaultValue, float minValue, float maxValue, ModifierType modifierType = ModifierType.SimpleModifier)
        {
            // Marking the node ranged makes the base AppendSystemsInRangeIfRanged run its range
            // query and makes the blueprint report IsRanged.
            IsRanged = true;
            AddFixedChild(Amount = new StoryNumberNode(LabelName[modifierType], LabelHelpInfo[modifierType], defaultValue, minValue, maxValue));
            Amount.Serialization.IdentifierName = "Amount";
            // Range defaults to 4 and can be set from 0 to 100.
            AddFixedChild(RangeNode = new StoryNumberNode("Range", 4.0f, 0.0f, 100.0f));
        }

        public SimpleRangedInstallationFlagEffectWithAmountNode(ModifierType modifierType) : this(0.0f, -100.0f, 100.0f, modifierType)
        {
        }

        public SimpleRangedInstallationFlagEffectWithAmountNode() : this(0.0f, -100.0f, 100.0f, ModifierType.SimpleModifier)
        {
        }

        public override LazyText GetShortDescription(StarSystem starSystem)
        {
            using (TFlagEffect flagEffect = (TFlagEffect)Get(starSystem))
            {
                return flagEffect.GetShortDescription();
            }
        }

        protected override void OnLoad(CreatorPack creatorPack)
        {
            base.OnLoad(creatorPack);
            // The reason text is the localized ranged-installation prefix, a space, and then the
            // installation name. The range is rounded the same way as in the Range property.
            creatorPack.SetConfig(GetConfigName(), GetConfig(Parameters.GetString("RangedInstallation.FlagReason") + " " + GetInstallationName(), Amount.GetValue(), (int)Math.Round(RangeNode.GetValue())));
        }
    }
}
