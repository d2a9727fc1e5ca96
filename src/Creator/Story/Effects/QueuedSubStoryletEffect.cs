/*
 * Defers a sub story event. The effect owns a TriggerStoryEventNode as a fixed child, and Do
 * queues a call to that node instead of running it at once. Its ordering is set to Final.
 */
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
    [HideFromEditor]
    internal class QueuedSubStoryletEffect : StoryNodeEffect
    {
        private TriggerStoryEventNode TriggerNode;

        public QueuedSubStoryletEffect()
            : base(null, null)
        {
            Ordering = StoryNodeEffectOrdering.Final;
            
            AddFixedChild(TriggerNode = new TriggerStoryEventNode());
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Game.Events.QueueEvent
            (
                () =>
                {
                    // Runs when the queue is processed, with null update and decision.
                    TriggerNode.Do(null, null);
                }
            );
        }
        
        /// <summary>
        /// No description script is produced for this effect.
        /// </summary>
        public override string GetDescriptionScript()
        {
            return null;
        }

        
    }
}
