/*
 * Connects wars to the story system with four pieces. A storylet is bound to a faction and an
 * enemy faction. A list fires every such storylet for one pair. A filter tests whether a faction
 * is at war with a linked faction. A derivation expands a faction into the factions it is
 * explicitly at war with. Callers pass both factions through Do or DoDebug, which assign them to
 * the storylet's two context children before its conditions are tested.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using System.Collections.Generic;
using System.Resources;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Creator
{
    class StoryEventRelatedToWar : Storylet
    {
        RelatedFaction Faction;
        RelatedFaction EnemyFaction;
        public StoryEventRelatedToWar()
            : base()
        {
            Faction = new RelatedFaction("Faction",
                "This is the starting faction of the event", "Faction");
            
            // Added as a non-removable child so it keeps index 0, which OnRefsUpdated reads back
            // as Faction.
            StoryNodeContext.AddNonRemovableChild(Faction);

            EnemyFaction = new RelatedFaction("Enemy Faction",
                "This is a faction that is directly at war with the first faction (i.e. the attacker or defender in the war, not a related party).",
                "EnemyFaction");

            // Sits at index 1 of the context, the position OnRefsUpdated reads back as
            // EnemyFaction.
            StoryNodeContext.AddNonRemovableChild(EnemyFaction);
        }

        /// <summary>
        /// Rebinds the fields to the context children by position after references change. A child
        /// that is not a RelatedFaction makes the 'as' cast yield null.
        /// </summary>
        protected override void OnRefsUpdated()
        {
            if (StoryNodeContext.NumChildren > 0)
                Faction = StoryNodeContext.GetChild(0) as RelatedFaction;

            if (StoryNodeContext.NumChildren > 1)
                EnemyFaction = StoryNodeContext.GetChild(1) as RelatedFaction;
        }


        public void Do(Faction faction, Faction enemyFaction)
        {
            Faction.Entity = faction;
            EnemyFaction.Entity = enemyFaction;
            // The entities are set first because the conditions tested here read them.
            TestConditionsAndTriggerStochastically();
        }


        public void DoDebug(Faction faction, Faction enemyFaction)
        {
            Faction.Entity = faction;
            EnemyFaction.Entity = enemyFaction;
            // Binds the pair as Do does, but uses the non-stochastic trigger with trace debugging
            // switched on.
            TestConditionsAndTrigger(isTraceDebugEnabled: true);            
        }
    }

    class StoryEventsOnWarList : StoryEventsList<StoryEventRelatedToWar>
    {
        public StoryEventsOnWarList(Game game) : base(game)
        {

        }

        /// <summary>
        /// Passes the same pair to each storylet in list order, and each one decides stochastically
        /// whether it fires.
        /// </summary>
        public void Do(Faction faction, Faction enemyFaction)
        {
            var eventList = EventList;

            for (int i=0; i < eventList.Count; ++i)
            {
                eventList[i].Do(faction, enemyFaction);
            }
        }

        /// <summary>
        /// The iterator is lazy, so each action is built only when enumerated. Its lambda captures
        /// that storylet and both factions, and invoking it later runs DoDebug with them. Labels
        /// look like "StoryName (enemy)".
        /// </summary>
        public IEnumerable<Diagnostics.DebugAction> GetDebugActions(Faction faction, Faction enemyFaction)
        {
            var eventList = EventList;

            for (int i = 0; i < eventList.Count; ++i)
            {
                var story = eventList[i];
                yield return new Diagnostics.DebugAction(story.StoryName + " (" + enemyFaction.ToString() + ")",
                    () => story.DoDebug(faction, enemyFaction));
            }
        }
    }


    class IsAtWarWithFilter : FilterOnRelationship<Faction, Faction>
    {
        StoryBoolNode ExplicitlyAtWar;

           public IsAtWarWithFilter()
            : base()
        {
           // Starts unchecked, so by default the broader considered-at-war test is used.
           AddFixedChild(ExplicitlyAtWar = new StoryBoolNode("Only Direct Wars", false));
        }

        public override bool PassesFilter(Faction obj)
        {
            // When no other faction is linked, the else branch rejects every candidate.
            var otherFaction = OtherLink.Get();

            if (otherFaction != null)
            {
                if (ExplicitlyAtWar.IsChecked)
                    return obj.Get<FactionWars>().IsExplicitlyAtWarWith(otherFaction);
                else
                    return obj.Get<FactionWars>().IsConsideredAtWarWith(otherFaction);
                
            }
            else
                return false;
        }

        public override string GetDescriptionScript()
        {
            // Returns null when nothing is linked, the same case in which PassesFilter rejects
            // everything.
            if (OtherLink.HasValue)
            {
                if (ExplicitlyAtWar.IsChecked)
                    return "is directly at war with  " + OtherLink.GetDescriptionScript();
                else
                    return "is directly or indirectly at war with " + OtherLink.GetDescriptionScript();
            }
            else
                return null;
        }
    }


    class FactionsExplicitlyAtWarWithDerivation : Derivation<Faction, Faction>
    {
        /// <summary>
        /// Scratch buffer reused across calls to Derive.
        /// </summary>
        List<Faction> FactionList = new List<Faction>();

        protected override void Derive(Faction faction)
        {
            // A null or disabled faction, or one without FactionWars, derives nothing.
            if (faction != null && faction.IsEnabled)
            {
                var factionWars = faction.Get<FactionWars>();

                if (factionWars != null)
                {
                    factionWars.AppendFactionsExplictlyAtWarWith(FactionList);

                    AddDerived(FactionList);
                    // Cleared after AddDerived so the next faction starts from an empty list
                    // instead of adding to the previous results.
                    FactionList.Clear();
                }
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the factions directly at war with ";
        }
    }
}
