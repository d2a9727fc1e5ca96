/*
 * Story event that runs inside a gathering. Its stage decides which per-stage list it joins, and
 * an option can limit it to major gatherings. Before testing its conditions, every entry point
 * fills six context elements from the gathering: the gathering itself, host, hosting house,
 * location, organizer and participants. The entry points differ only in how they trigger: by
 * chance, only when conditions hold, or forced for debugging.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.StoryEvents
{
    class StoryEventInGathering : Storylet
    {
        public bool IsMajorOnly => IsMajorOnlyNode.IsChecked;
        public GatheringsStoryStages Stage => StageNode.GetSelectedItem();

        RelatedGathering Gathering;
        RelatedHost Host;
        RelatedHouse HostingHouse;
        RelatedStarSystem Location;
        RelatedOrganizer Organizer;
        RelatedGatheringParticipants ParticipantList;
        StoryBoolNode IsMajorOnlyNode;
        StoryEnumSelectionNode<GatheringsStoryStages> StageNode;

        public StoryEventInGathering() : this(DefaultConfig) { }
        public StoryEventInGathering(Config config) : base(config)
        {
            // Positions 3 and 4 among the storylet's fixed children.
            InsertFixedChild(3, IsMajorOnlyNode = new StoryBoolNode("Is Major Only", false));
            InsertFixedChild(4, StageNode = new StoryEnumSelectionNode<GatheringsStoryStages>("Stage", null));

            // The order of these six children is what OnRefsUpdated relies on, reading them back
            // as indices 0 to 5. Reordering them here breaks that lookup.
            StoryNodeContext.AddNonRemovableChild(Gathering = new RelatedGathering("Gathering", variableName: "Gathering"));
            StoryNodeContext.AddNonRemovableChild(Host = new RelatedHost());
            StoryNodeContext.AddNonRemovableChild(HostingHouse = new RelatedHouse("HostingHouse", null, "HostingHouse", true, true));
            StoryNodeContext.AddNonRemovableChild(Location = new RelatedStarSystem("Location", null, "Location"));
            StoryNodeContext.AddNonRemovableChild(Organizer = new RelatedOrganizer());
            StoryNodeContext.AddNonRemovableChild(ParticipantList = new RelatedGatheringParticipants());
        }

        /// <summary>
        /// Rebinds the fields to the context children after references are updated, matching each
        /// by its position.
        /// </summary>
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            if (StoryNodeContext.NumChildren > 0)
            {
                Gathering = StoryNodeContext.GetChild(0) as RelatedGathering;
            }

            if (StoryNodeContext.NumChildren > 0)
            {
                Host = StoryNodeContext.GetChild(1) as RelatedHost;
            }

            if (StoryNodeContext.NumChildren > 0)
            {
                HostingHouse = StoryNodeContext.GetChild(2) as RelatedHouse;
            }

            if (StoryNodeContext.NumChildren > 0)
            {
                Location = StoryNodeContext.GetChild(3) as RelatedStarSystem;
            }

            if (StoryNodeContext.NumChildren > 0)
            {
                Organizer = StoryNodeContext.GetChild(4) as RelatedOrganizer;
            }

            if (StoryNodeContext.NumChildren > 0)
            {
                ParticipantList = StoryNodeContext.GetChild(5) as RelatedGatheringParticipants;
            }
        }

		/// <summary>
		/// Reads the gathering set by PopulateRelatedEntities, so it must follow a Do call. For
		/// example, a base probability of 0.4 becomes 0.1 for a minor gathering.
		/// </summary>
		protected override float GetProb()
		{
			// minor gatherings less likely to create story events
			return base.GetProb() * (Gathering.Gathering.IsMajor ? 1f : 0.25f);
		}

	    /// <summary>
	    /// Normal path used by Trigger: the event fires by chance when its conditions hold.
	    /// </summary>
	    public void Do(Gathering gathering)
        {
            PopulateRelatedEntities(gathering);
            TestConditionsAndTriggerStochastically();
        }

        public void DoIfConditionsMet(Gathering gathering)
        {   
            PopulateRelatedEntities(gathering);
            TestConditionsAndTrigger(false);     
        }

        /// <summary>
        /// Forced path for a primed event; the true argument is the only difference from
        /// DoIfConditionsMet.
        /// </summary>
        public void DoDebug(Gathering gathering)
        {
            PopulateRelatedEntities(gathering);
            TestConditionsAndTrigger(true);
        }
            
        /// <summary>
        /// The location is always the hosting house's home system. Host and organizer also get the
        /// gathering so their usable filters can check tags.
        /// </summary>
        void PopulateRelatedEntities(Gathering gathering)
        {
            Gathering.Gathering = gathering;
            Host.Entity = gathering.Host;
            Host.Gathering = gathering;
            HostingHouse.Entity = gathering.HostingHouse;
            Location.Entity = gathering.HostingHouse.HomeSystem;
            Organizer.Entity = gathering.Organizer;
            Organizer.Gathering = gathering;
            ParticipantList.SetValue(gathering);
        }

        public static Config DefaultConfig = new Config(null, null, true, "MTTH", null, 1f, null, true, true, true, true, false);
    }
}
