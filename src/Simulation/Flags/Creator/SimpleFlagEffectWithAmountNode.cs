/*
 * Two editor node bases that each turn their settings into a flag-effect config and register it
 * under TextKey on load. SimpleFlagEffectNode holds only a reason text;
 * SimpleFlagEffectWithAmountNode also holds an amount whose label and help text depend on the
 * modifier type. Subclasses supply GetConfig to build the concrete config from these values, and
 * the serialized text key name is the flag effect type's name.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags.Creator {

   internal abstract class SimpleFlagEffectNode<TEntity, TFlagEffect, TConfig> : FlagEffectNode<TEntity>
		where TEntity : Entity
		where TFlagEffect : SimpleFlagEffect<TEntity, TConfig>
		where TConfig : SimpleFlagEffectConfig {


        protected StoryStringNode ReasonDescriptionScript { get; private set; }


		public SimpleFlagEffectNode( ) : base( null, null ) {

			Serialization.TextKeyName = typeof( TFlagEffect ).Name;

            AddFixedChild( ReasonDescriptionScript = new StoryStringNode( StringPropertySize.Small, false, null, "Reason", "Shown when mousing over this " + typeof( TEntity ).Name + "'s area scores.  Have access to {" + typeof( TEntity ).Name + "} for context", null ) );
			ReasonDescriptionScript.Serialization.Mode = SerializationMode.TextAttribute;
		}

		protected override void OnLoad( CreatorPack creatorPack ) {

			base.OnLoad( creatorPack );
			// Calls base first, then registers the subclass's config under this node's TextKey.
			creatorPack.SetConfig( TextKey, GetConfig( ReasonDescriptionScript.GetValue( ) ) );
		}

        protected abstract TConfig GetConfig( string reasonDescriptionScript );
    }

	internal abstract class SimpleFlagEffectWithAmountNode<TEntity, TFlagEffect, TConfig> : FlagEffectNode<TEntity>
		where TEntity : Entity
		where TFlagEffect : SimpleFlagEffect<TEntity, TConfig>
		where TConfig : SimpleFlagEffectConfigWithAmount {


        /// <summary>
        /// Label and help text per modifier type; a modifier type missing from these tables makes
        /// the constructor throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<ModifierType, string> LabelName = new Dictionary<ModifierType, string>( ) {

            { ModifierType.SimpleModifier,      "Amount (Modifier)" },
            { ModifierType.SimpleMultiplier,    "Amount (Multiplier)" },
            { ModifierType.PercentageModifier,  "Percentage (Modifier)" },
            { ModifierType.PercentageMultiplier, "Percentage (Multiplier)" }
        };

        private static Dictionary<ModifierType, string> LabelHelpInfo = new Dictionary<ModifierType, string>( ) {

            { ModifierType.SimpleModifier,      "Amount is added to the base value" },
            { ModifierType.SimpleMultiplier,    "The base value is multiplied by Amount" },
            { ModifierType.PercentageModifier,  "The given percentage of the base value is added to the base value" },
            { ModifierType.PercentageMultiplier, "The base value is multiplied by the given percentage" }
        };


        protected StoryNumberNode Amount { get; private set; }
        protected StoryStringNode ReasonDescriptionScript { get; private set; }


        public SimpleFlagEffectWithAmountNode( float defaultValue, float minValue, float maxValue, ModifierType modifierType = ModifierType.SimpleModifier ) : base( null, null ) {

			Serialization.TextKeyName = typeof( TFlagEffect ).Name;

            // The label shown depends on the modifier type, e.g. "Percentage (Multiplier)" for
            // PercentageMultiplier.
            AddFixedChild( Amount = new StoryNumberNode( LabelName[ modifierType ], LabelHelpInfo[ modifierType ], defaultValue, minValue, maxValue ) );
            // The identifier is fixed as "Amount", and every label from the table is added as an
            // alias, so an amount stored under any of the four labels can still be matched.
            Amount.Serialization.IdentifierName = "Amount";
            Amount.Serialization.AddAttributeIdentifierNameAlias( LabelName[ ModifierType.SimpleModifier ], false );
            Amount.Serialization.AddAttributeIdentifierNameAlias( LabelName[ ModifierType.SimpleMultiplier ], false );
            Amount.Serialization.AddAttributeIdentifierNameAlias( LabelName[ ModifierType.PercentageModifier ], false );
            Amount.Serialization.AddAttributeIdentifierNameAlias( LabelName[ ModifierType.PercentageMultiplier ], false );

            AddFixedChild( ReasonDescriptionScript = new StoryStringNode( StringPropertySize.Small, false, null, "Reason", "Shown when mousing over this " + typeof( TEntity ).Name + "'s area scores.  Have access to {" + typeof( TEntity ).Name + "} and {Amount} for context", null ) );
			ReasonDescriptionScript.Serialization.Mode = SerializationMode.TextAttribute;
		}

        /// <summary>
        /// Both shorter constructors use a default of 0 and a range of -100 to 100; the
        /// parameterless one also picks SimpleModifier.
        /// </summary>
        public SimpleFlagEffectWithAmountNode( ModifierType modifierType ) : this( 0.0f, -100.0f, 100.0f, modifierType ) { }
        public SimpleFlagEffectWithAmountNode( ) : this( 0.0f, -100.0f, 100.0f, ModifierType.SimpleModifier ) { }

        protected override void OnLoad( CreatorPack creatorPack ) {

			base.OnLoad( creatorPack );
			// The config receives the reason text and the amount as loaded, in that order.
			creatorPack.SetConfig( TextKey, GetConfig( ReasonDescriptionScript.GetValue(), Amount.GetValue() ) );
		}

        protected abstract TConfig GetConfig( string reasonDescriptionScript, float amount );
    }
}
