/*
 * Defines a story effect that adds a named flag to every entity of type T resolved from a link,
 * with concrete subclasses for characters, houses, star systems, factions and leagues. The
 * constructor builds the editable child nodes; OnLoad registers a state config built from them
 * under TextKey, and Do later fetches a custom state for that key, attaches the flag effects from
 * the dynamic children and adds the flag. Entities that already carry a flag of that name are left
 * untouched. A single entity list is reused as a scratch buffer and emptied after each use.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags.Creator {

    internal abstract class AddFlagStoryNodeEffect<T> : ComplexStoryNodeEffect<FlagEffectNode<T>>
	where T : Entity {

        /// <summary>
        /// A visible flag needs a public name; a hidden flag needs no public name and may carry
        /// flag effects.
        /// </summary>
        public override bool IsValid { get { return base.IsValid && ( ( ShowAsState.IsChecked &&
            !string.IsNullOrEmpty( PublicName.GetValue() ) ) || ! ShowAsState.IsChecked ); } }

        public AddFlagStoryNodeEffect( ) : base( null, null ) {

            // Dynamic children are the FlagEffectNode<T> items that Do turns into flag effects,
            // one per child.
            Serialization.TextKeyName = "Flag";
            Serialization.DynamicChildName = "FlagEffect";

            // The link label comes from the type name, e.g. "Character(s)" for T = Character.
            AddFixedChild( EntityLink = new ListLink<T>( typeof( T ).Name + "(s)" ) );
            AddFixedChild(FlagName = new StoryStringNode( StringPropertySize.Small,
                               false, @"[^a-z,A-Z,+,\-,;,_]", "Flag Name", null ) );
            AddFixedChild( ShowAsState = new StoryBoolNode( "Show As State", "If set, this flag will appear on the entity's status bar.  Otherwise the flag\r\nwill not be shown to the player.  They will still see any flag effects.", false ) );
            AddFixedChild( ShowAsImportant = new StoryBoolNode( "Show As Important", "If set and the flag is on a character, it will appear on the character's portrait", false ) );
            AddFixedChild( PublicName = new StoryStringNode( StringPropertySize.Small, true, null, "Name Shown", "This is the name of the flag as shown to the player", null ) );
            // The shown name and tooltip are serialized as text attributes rather than as ordinary
            // child values.
            PublicName.Serialization.Mode = SerializationMode.TextAttribute;
            AddFixedChild( TooltipScript = new StoryStringNode( StringPropertySize.Large, true, null, "Tooltip", "Note that you only have one piece of context for this text;\r\n\r\n    {Character}, if the flag is set on a Character\r\n    {House}, if the flag is set on a House\r\n    {StarSystem}, if the flag is set on a Star System\r\n    {Faction}, if the flag is set on a Faction\r\n    {League}, if the flag is set on a League", null ) );
            TooltipScript.Serialization.Mode = SerializationMode.TextAttribute;
            AddFixedChild( ContextObject = new UntypedLink( "Context Object", "Stores a reference to an object in the flag, also \r\nmaking it availabe in the tooltip text as {Context}.\r\nIf the player clicks on the flag, the object will be\r\nfocused on.", true ) );
            AddFixedChild( RemoveAfter = new RemoveAfter() );
            AddFixedChild( Icon = new StoryIconNode( null, null, "icon_kinclose" ) );
        }

        protected override void OnLoad( CreatorPack creatorPack ) {

            // The remove-after value is truncated by the int cast, so 2.7 becomes 2. Do relies on
            // this config being registered under TextKey before it calls EntityCustomState.Get.
            creatorPack.SetConfig( TextKey, new EntityCustomState.StateConfig( FlagName.GetValue(), ShowAsState.IsChecked, ShowAsImportant.IsChecked, PublicName.GetValue(), TooltipScript.GetValue(), (int) RemoveAfter.GetValue( ), Icon.GetIconName( ), Icon.GetColor( ) ) );
		}

		public override void Do( EventUpdate update, Decision decision ) {

			// Fills the reused buffer with the linked entities; it is cleared at the end of Do.
			EntityLink.Get( EntityList );

			for ( int i = 0; i < EntityList.Count; i++ ) {

				T entity = EntityList[i];
                IEntityFlagsTracker flagsTracker = entity.Get<IEntityFlagsTracker>( );

                // Entities without a flags tracker, or already holding this flag under any context
                // (null is passed as context), are skipped, so an existing flag keeps its state.
                if ( flagsTracker != null && ! flagsTracker.HasFlag( FlagName.GetValue( ), null ) ) {

                    EntityCustomState customState = EntityCustomState.Get( Game, TextKey, entity, ContextObject.Get( ) );

                    for ( int j = 0; j < NumDynamicChildren; j++ ) {

                        // Each dynamic child builds an effect for this entity; a null result adds
                        // nothing.
                        IFlagEffect flagEffect = ( GetDynamicChild( j ) as FlagEffectNode<T> ).Get( entity );

                        if ( flagEffect != null )
                            customState.AddFlagEffect( flagEffect );
                    }

                    // The flag is added only after all effects are attached to the custom state.
                    flagsTracker.AddFlag( FlagName.GetValue( ), customState );
                }
			}

			EntityList.Clear( );
		}

		public override string GetDescriptionScript( ) {

            // Hidden flags produce no description, matching the visible-flag rule in IsValid.
            if ( ShowAsState.IsChecked )
                return @"Adds the <v>" + PublicName.GetValue() + "</v> trait to " + EntityLink.GetDescriptionScript();
            else
                return null;
        }

        /// <summary>
        /// Scratch buffer shared by calls to Do; it holds entities only during one call.
        /// </summary>
        private List<T> EntityList = new List<T>( );

        private ListLink<T> EntityLink;
        private StoryStringNode FlagName;
        private StoryBoolNode ShowAsState;
        private StoryBoolNode ShowAsImportant;
        private StoryStringNode PublicName;
        private StoryStringNode TooltipScript;
        private UntypedLink ContextObject;
        private RemoveAfter RemoveAfter;
        private StoryIconNode Icon;
	}


    internal class AddFlagToCharacterEffect : AddFlagStoryNodeEffect<Character>
    {
    }


    internal class AddFlagToHouseEffect : AddFlagStoryNodeEffect<House>
    {
    }


    internal class AddFlagToStarSystemEffect : AddFlagStoryNodeEffect<StarSystem>
    {
    }

    internal class AddFlagToFactionEffect : AddFlagStoryNodeEffect<Faction>
    {
    }

    internal class AddFlagToLeagueEffect : AddFlagStoryNodeEffect<Data.Entities.League>
    {
    }
}
