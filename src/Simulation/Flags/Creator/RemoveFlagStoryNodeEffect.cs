/*
 * Story effect that removes a named flag from each entity resolved from a link, with subclasses
 * for each entity kind. Entities without a flags tracker are skipped.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags.Creator {

    internal abstract class RemoveFlagStoryNodeEffect<T> : StoryNodeEffect
	where T : Entity {


		public RemoveFlagStoryNodeEffect(  ) : base( null, null ) {

			AddFixedChild( EntityLink = new ListLink<T>( typeof( T ).Name + "(s)" ) );
			AddFixedChild(FlagName = new StoryStringNode( StringPropertySize.Tiny, false, "Flag Name" ) );
		}

		public override void Do( EventUpdate update, Decision decision ) {

			// Both Do and GetDescriptionScript fill the same reused buffer and clear it before
			// returning.
			EntityLink.Get( EntityList );

			for ( int i = 0; i < EntityList.Count; i++ ) {

				T entity = EntityList[i];
                IEntityFlagsTracker flagsTracker = entity.Get<IEntityFlagsTracker>( );

				if ( flagsTracker != null ) {

					flagsTracker.RemoveFlag( FlagName.GetValue( ) );
				}
			}

			EntityList.Clear( );
		}

		/// <summary>
		/// Builds one line per linked entity whose flag exists and is visible, joined by newlines;
		/// returns null when no such flag is found.
		/// </summary>
		public override string GetDescriptionScript( ) {

			string script = null;

			EntityLink.Get( EntityList );

			for ( int i = 0; i < EntityList.Count; i++ ) {

				T entity = EntityList[i];
				IEntityFlagsTracker flagsTracker = entity.Get<IEntityFlagsTracker>( );

				if ( flagsTracker != null ) {

					IEntityFlag flag = flagsTracker.GetFlag( FlagName.GetValue( ) );

					if ( flag != null && flag.IsVisible ) {

						if ( ! string.IsNullOrEmpty( script ) )
							script += System.Environment.NewLine;

						// Each line uses the link's description and the flag's own text, not the
						// flag name.
						script += EntityLink.GetDescriptionScript() + " loses <v>" + flag.Text + "</v> trait";
					}
				}
			}

			EntityList.Clear( );

			return script;
		}


		private List<T> EntityList = new List<T>( );

		private ListLink<T> EntityLink;
        private StoryStringNode FlagName;
    }


	internal class RemoveFlagFromCharacterEffect : RemoveFlagStoryNodeEffect<Character>
	{
	}


	internal class RemoveFlagFromHouseEffect : RemoveFlagStoryNodeEffect<House>
	{
	}


	internal class RemoveFlagFromStarSystemEffect : RemoveFlagStoryNodeEffect<StarSystem>
	{
	}


	internal class RemoveFlagFromFactionEffect : RemoveFlagStoryNodeEffect<Faction>
	{
	}


	internal class RemoveFlagFromLeagueEffect : RemoveFlagStoryNodeEffect<Data.Entities.League>
	{
	}
}
