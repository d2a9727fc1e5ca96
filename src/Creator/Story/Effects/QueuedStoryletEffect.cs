/*
 * Defines a story effect that is also a storylet. When run, it queues a deferred call that tests
 * its own conditions and triggers itself. It reports itself as the only storylet it contains. Its
 * ordering is always Final.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
    [HideFromEditor]
    internal class QueuedStoryletEffect : Storylet, IStoryNodeEffect, IStoryContainingEffect
    {
        public StoryNodeEffectOrdering Ordering { get { return StoryNodeEffectOrdering.Final; } }
        public IList<Storylet> StoryletList { get { return _StoryLetList.AsReadOnlyReuse(); } }

        private XList<Storylet> _StoryLetList = new XList<Storylet>();

        public QueuedStoryletEffect()
            : base("Queued Storylet", null, false)
        {
            HelpInfo = "The following storylet will be triggered when the entire event chain is finished,\r\nirrespective from where the effect is triggered.";
            // The contained-storylet list holds this instance, so StoryletList exposes the effect
            // itself.
            _StoryLetList.Add(this);
        }

        public void Do(EventUpdate update, Decision decision)
        {
            // update and decision are not used. The work happens when the events queue runs the
            // lambda, not when Do is called.
            Game.Events.QueueEvent
            (
                () =>
                {
                    TestConditionsAndTrigger(false);
                }
            );
        }
    }
}
