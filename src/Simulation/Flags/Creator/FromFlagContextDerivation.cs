/*
 * Derives the context object stored on a named flag, for characters, houses, star systems,
 * factions and leagues. Derive adds a result only when the input is an Entity with an EntityFlags
 * component, the flag exists, and its context object is of type T; any other case adds nothing.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags.Creator {

    internal abstract class FromFlagContextDerivation<T> : ComplexUntypedDerivation<T>
        where T : class {

        public FromFlagContextDerivation() {

            AddFixedChild( FlagName = new StoryStringNode( StringPropertySize.Small, false, "Flag Name", null ) );
        }

        protected override void Derive( object obj ) {

            if ( obj is Entity entity ) {

                EntityFlags flags = entity.Get<EntityFlags>( );

                if ( flags != null ) {

                    IEntityFlag flag = flags.GetFlag( FlagName.GetValue( ) );

                    if ( flag != null ) {

                        // A context of another type, or a null context, fails this type test and
                        // is not added.
                        if ( flag.ContextObject is T context) {

                            AddDerived( context );
                        }
                    }
                }
            }
        }

        private StoryStringNode FlagName;
    }


    internal class CharacterFromFlagContextDerivation : FromFlagContextDerivation<Character>
    {
    }


    internal class HouseFromFlagContextDerivation : FromFlagContextDerivation<House>
    {
    }


    internal class StarSystemFromFlagContextDerivation : FromFlagContextDerivation<StarSystem>
    {
    }


    internal class FactionFromFlagContextDerivation : FromFlagContextDerivation<Faction>
    {
    }


    internal class LeagueFromFlagContextDerivation : FromFlagContextDerivation<Data.Entities.League>
    {
    }
}
