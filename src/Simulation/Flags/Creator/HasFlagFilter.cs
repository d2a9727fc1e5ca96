/*
 * Editor filter that passes entities of type T carrying a named flag, with subclasses for each
 * entity kind. When the context link is set, the flag's context must match the linked object as
 * well.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags.Creator {

    internal abstract class HasFlagFilter<T> : ComplexFilter<T>
		where T : Entity {

        protected StoryStringNode FlagName { get; private set; }
        protected UntypedLink ContextObject { get; private set; }

        public HasFlagFilter() : base( null, null ) {

            AddFixedChild( FlagName = new StoryStringNode( StringPropertySize.Tiny, false, "Flag Name" ) );
            AddFixedChild( ContextObject = new UntypedLink("Context Object", "If set, the flag's context is also checked to determine if it matches the given object", true) );
        }

        public override bool PassesFilter( T obj ) {

            // A null entity, or one without a flags tracker, fails the filter.
            if ( obj != null ) {

                IEntityFlagsTracker flags = obj.Get<IEntityFlagsTracker>( );

                if ( flags != null )
                    return flags.HasFlag( FlagName.GetValue(), ContextObject.Get( ) );
            }

            return false;
        }

        public override string GetDescriptionScript( ) {

            // The flag name is spaced out by ExtraText.AddSpacesToSentence for display.
            return "tagged with <v>" + ExtraText.AddSpacesToSentence( FlagName.GetValue( ), true ) + "</v>";
        }
    }

	internal class HasFlagCharacter : HasFlagFilter<Character>
	{
	}

	internal class HasFlagHouse : HasFlagFilter<House>
	{
	}

	internal class HasFlagStarSystem : HasFlagFilter<StarSystem>
	{
	}

	internal class HasFlagFaction : HasFlagFilter<Faction>
	{
	}

	internal class HasFlagLeague : HasFlagFilter<Data.Entities.League>
	{
	}
}
