/*
 * Holds the gathering story events of one stage for the story events system. Reload rebuilds the
 * list from the creator pack library, keeping only this stage's events, sorted by story name. It
 * then hands each story the game, so Trigger runs them in a stable alphabetical order.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.StoryEvents
{
    class StoryEventInGatheringList : IStoryEventsList
    {
        XList<StoryEventInGathering> _EventList = new XList<StoryEventInGathering>();
        Game Game;
        GatheringsStoryStages Stage;

        /// <summary>
        /// A read-only view; callers cannot add or remove events through it.
        /// </summary>
        public IList<StoryEventInGathering> EventList => _EventList.AsReadOnlyReuse();

        public StoryEventInGatheringList(Game game, GatheringsStoryStages stage)
        {
            Game = game;
            Stage = stage;
        }

        public void Reload()
        {
            // Replaces the whole list rather than editing it, so events no longer in the library
            // or moved to another stage drop out.
            _EventList = new XList<StoryEventInGathering>(
                Main.CreatorPackLibrary.GetAll<StoryEventInGathering>()
                .Where(s => s.Stage == Stage)
                .OrderBy(s => s.StoryName)
            );

            foreach (var story in _EventList)
            {
                // Each story is given its own references and the game before it can run.
                story.SetRefs(story, Game);
            }
        }
    }
}
