using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Creator.Events
{
    /// <summary>
    /// Base for story events fired by a battle. Each call fills the seven related-entity nodes from
    /// one side's combat plan before evaluating or triggering, so the same storylet can serve
    /// either side.
    /// </summary>
    abstract class StoryEventInCombatBase : Storylet
    {
        public StoryEventInCombatBase() : this(DefaultConfig)
        {
        }
        public StoryEventInCombatBase(Config config)
            : base(config)
        {
            // These seven children are added in a fixed order that OnRefsUpdated reads back by
            // index (0 to 6). Reordering or inserting here breaks that mapping.
            Fleet = new RelatedFleet("Fleet", null, "Fleet");
            StoryNodeContext.AddNonRemovableChild(Fleet);
            OpponentFleet = new RelatedFleet("Opponent Fleet", null, "OpponentFleet");
            StoryNodeContext.AddNonRemovableChild(OpponentFleet);
            Commander = new RelatedCharacter("Commander", null, "Commander", true, false);
            StoryNodeContext.AddNonRemovableChild(Commander);
            FleetMaster = new RelatedCharacter("FleetMaster", null, "FleetMaster", true, true);
            StoryNodeContext.AddNonRemovableChild(FleetMaster);
            OpponentCommander = new RelatedCharacter("OpponentCommander", null, "OpponentCommander", true, false);
            StoryNodeContext.AddNonRemovableChild(OpponentCommander);
            OpponentFleetMaster = new RelatedCharacter("OpponentFleetMaster", null, "OpponentFleetMaster", true, true);
            StoryNodeContext.AddNonRemovableChild(OpponentFleetMaster);
            StarSystem = new RelatedStarSystem("StarSystem", null, "StarSystem");
            StoryNodeContext.AddNonRemovableChild(StarSystem);
        }

        /// <summary>
        /// Rebinds the fields to the context's children by position, since after refs are updated
        /// the field references may no longer point at the live child nodes.
        /// </summary>
        protected override void OnRefsUpdated()
        {
            // With no children there is nothing to rebind, and the fields keep their values.
            // Otherwise at least seven children are assumed. An 'as' mismatch leaves the field
            // null rather than throwing.
            if (StoryNodeContext.NumChildren > 0)
            {
            Fleet = StoryNodeContext.GetChild(0) as RelatedFleet;
            OpponentFleet = StoryNodeContext.GetChild(1) as RelatedFleet;
            Commander = StoryNodeContext.GetChild(2) as RelatedCharacter;
            FleetMaster = StoryNodeContext.GetChild(3) as RelatedCharacter;
            OpponentCommander = StoryNodeContext.GetChild(4) as RelatedCharacter;
            OpponentFleetMaster = StoryNodeContext.GetChild(5) as RelatedCharacter;
            StarSystem = StoryNodeContext.GetChild(6) as RelatedStarSystem;
            }
        }

        private RelatedFleet Fleet;
        private RelatedFleet OpponentFleet;
        private RelatedCharacter Commander;
        private RelatedCharacter FleetMaster;
        private RelatedCharacter OpponentCommander;
        private RelatedCharacter OpponentFleetMaster;
        private RelatedStarSystem StarSystem;

        /// <summary>
        /// Returns the trigger probability for this side without triggering. The entities are
        /// populated first so that conditions see this battle's fleets.
        /// </summary>
        public float GetProb(CombatPlanForSide combatPlan)
        {
            PopulateRelatedEntities(combatPlan);
            return GetTriggerProb(true);
        }

        /// <summary>
        /// Tests the conditions and triggers according to the probability, using entities from this
        /// combat plan.
        /// </summary>
        public void Do(CombatPlanForSide combatPlan)
        {
            PopulateRelatedEntities(combatPlan);
            TestConditionsAndTriggerStochastically();
        }

        /// <summary>
        /// Tests the conditions and triggers with the flag set to true, instead of rolling
        /// stochastically as Do does.
        /// </summary>
        public void DoDebug(CombatPlanForSide combatPlan)
        {
            PopulateRelatedEntities(combatPlan);
            TestConditionsAndTrigger(true);
        }

        /// <summary>
        /// Overwrites the values from any previous call, so one instance can be reused across
        /// battles and sides. combatPlan and both of its fleets must be non-null.
        /// </summary>
        private void PopulateRelatedEntities(CombatPlanForSide combatPlan)
        {
            Fleet.Fleet = combatPlan.Fleet;
            OpponentFleet.Fleet = combatPlan.OpponentFleet;
            Commander.Entity = combatPlan.Fleet.Commander;
            FleetMaster.Entity = combatPlan.Fleet.FleetLeader;
            OpponentCommander.Entity = combatPlan.OpponentFleet.Commander;
            OpponentFleetMaster.Entity = combatPlan.OpponentFleet.FleetLeader;
            // The location is taken from this side's fleet only. The opponent's location is not
            // read.
            StarSystem.Entity = combatPlan.Fleet.Location;
        }

        //sets up all the flags and properties in the base class
        public static Config DefaultConfig = new Config(
            null, //label
            null, //heat
            true, //immediate
            "MTTH", //priority
            null, //chance
            1f, //tendency
            null, //allowRecursive
            true, //allowRepetition
            true,
            true,
            true,
            false);
    }

    /// <summary>
    /// A story that triggers while a battle is about to start, before the engagement is actually commenced.
    /// If the story triggers, the engagement status (combat started or retreat achieved) is
    /// at the discretion of the player or AI.
    /// </summary>
    [HideFromEditor]
    class StoryEventInCombatBefore : StoryEventInCombatBase
    {
        public StoryEventInCombatBefore()
        {
            this.HelpInfo = "This story event is potentially triggered at the start of a battle, before the \r\n" +
                "engagement actually starts.";
        }
    }

    /// <summary>
    /// A story that triggers during a battle.
    /// </summary>
    [HideFromEditor]
    class StoryEventInCombatDuring : StoryEventInCombatBase
    {
        public StoryEventInCombatDuring()
        {
            HelpInfo = "This story event is potentially triggered during a battle, before the \r\n" +
                "outcome is announced.";
            //We add a new node, but we must not break binary serialization compatibility with the existing child
            //nodes for StructuredStorylets - so we add it right in the middle of the child list.
            InsertFixedChild(3, ComebackStorySuitability = new StoryEnumSelectionNode<SuitabilityAsComebackStory>("Is Suitable As Comeback Story"));
        }

        /// <summary>
        /// Describes whether the story comes in the form that can factor in a combat outcome where one fleet must crumble and retreat.
        /// Mostly used AI logic.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
        private enum SuitabilityAsComebackStory
        {
            No,
            Yes,
            AIOnly,
            AIOpponentOnly,
        }

        StoryEnumSelectionNode<SuitabilityAsComebackStory> ComebackStorySuitability;

        /// <summary>
        /// Describes whether the story should be usually considered appropriate for a battle that is
        /// a seesaw.
        /// </summary>
        /// <param name="plan">The combat plan for one of the sides in the fight</param>
        /// <param name="sideThatNeedsComeback">The reference fleet is the one for the side that is most losing. (Loosely - it's the side of the fleet with most destroyed ships.)</param>
        /// <returns></returns>
        public bool IsSuitableAsComebackStory(CombatPlanForSide plan, Fleet sideThatNeedsComeback)
        {
            // No, and any unrecognised value, fall through to false.
            switch (ComebackStorySuitability.GetSelectedItem())
            {
                case SuitabilityAsComebackStory.Yes:
                    return plan.Fleet == sideThatNeedsComeback;
                case SuitabilityAsComebackStory.AIOnly:
                    // Only the comeback side qualifies, and only when this side's commander is not
                    // a player character.
                    return (plan.Fleet == sideThatNeedsComeback && !plan.Fleet.Commander.IsPlayerCharacter());
                case SuitabilityAsComebackStory.AIOpponentOnly:
                    // Here the story suits the side that is not the comeback side, again only for
                    // a non-player commander on this side.
                    return (plan.Fleet != sideThatNeedsComeback && !plan.Fleet.Commander.IsPlayerCharacter());
            }
            return false;
        }
    }
}
