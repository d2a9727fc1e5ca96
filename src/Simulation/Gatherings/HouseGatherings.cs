/*
 * Attaches a gatherings component to each house that keeps the tick of the house's last major
 * gathering, which is saved with the game. It also offers debug actions, through two factory
 * interfaces. One set starts a major or minor gathering for the house through the gatherings
 * domain. The other primes or unprimes any gathering story event so that the next run forces it
 * for this house.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Gatherings.StoryEvents;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Text.Parsing;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings
{
	[AttachOnEnable(typeof (House), true)]
	[DetachOnDisable(true)]
	class HouseGatherings : HouseComponent, IPersistable, IDebugActionFactory, IStoryEventFactory
	{
		/// <summary>
		/// Written only by TrackMajorGathering, and saved and restored with the house.
		/// </summary>
		[PersistableProperty]
		public int LastMajorGatheringTick { get; private set; }

	    /// <summary>
	    /// Internal-only actions that start a gathering at once for this house, with its current
	    /// head as the only character passed in the list.
	    /// </summary>
	    IEnumerable<DebugAction> IDebugActionFactory.GetDebugActions()
	    {
	        yield return new DebugAction("Gatherings: Trigger Major", DebugVisibility.Internal, () =>
	        {
	            var dom = Game.Domains.Get<GatheringsDom>();
	            // The major variant also passes an expected-house pattern and a trailing true,
	            // which the minor call does not take.
	            dom.DoMajor(House, new ParamedScript(Game, "Star Dynasties", House.GetCurrentHead()), GatheringsDom.ExpectedHousePattern.VassalsAndPoliticallyNearby, new List<Character> { House.GetCurrentHead() }, null, true);
	        });
	        yield return new DebugAction("Gatherings: Trigger Minor", DebugVisibility.Internal, () =>
	        {
	            var dom = Game.Domains.Get<GatheringsDom>();
	            dom.DoMinor(House, new ParamedScript(Game, "Star Dynasties", House.GetCurrentHead()), new List<Character> { House.GetCurrentHead() }, null);
	        });
	    }

        /// <summary>
        /// Builds one public action per gathering story event, across all stages.
        /// </summary>
        IEnumerable<DebugAction> IStoryEventFactory.GetDebugActions()
        {
            var dom = Game.Domains.Get<GatheringsDom>();
            // The pooled list is returned to its pool when the iterator finishes or is disposed,
            // so each action must not keep it; each captures only its own story and the domain.
            using (var list = PooledList<StoryEventInGathering>.Get(1000))
            {
                dom.StoryEvents.AppendEvents(list);

                for (int i = 0; i < list.Count; i++)
                {
                    var story = list[i];
                    // An event counts as primed for this house only when both the primed event and
                    // the primed house match. Any other event gets a PRIME action that replaces
                    // the current primed pair.
                    if (story == dom.StoryEvents.PrimedEvent && House == dom.StoryEvents.PrimedHouse)
                    {
                        yield return new DebugAction($"{story.StoryName} (UNPRIME)", DebugVisibility.Public, () =>
                        {
                            dom.StoryEvents.Prime(null, null);
                        });
                    }
                    else
                    {
                        yield return new DebugAction($"{story.StoryName} (PRIME)", DebugVisibility.Public, () =>
                        {
                            dom.StoryEvents.Prime(story, House);
                        });
                    }
                }
            }
        }


	    /// <summary>
	    /// Stamps the current galaxy tick, so later code can measure time since this house's last
	    /// major gathering.
	    /// </summary>
	    public void TrackMajorGathering()
		{
            LastMajorGatheringTick = Game.Galaxy.CurrentTime.Tick;
		}
	}
}
