/*
 * Effect that does nothing in the normal Do pass. Instead, the parameterless sequenced Do fires
 * the single trigger node the effect may hold.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
    internal class SequencedSubStoryletListEffect : StoryNodeEffect, ISequencedStorylet
    {
        private StoryLimitedCollectionNode<ITriggerStoryEventOnListNode> TriggerNodeContainer;

        public SequencedSubStoryletListEffect() : base(null, null)
        {
            Ordering = StoryNodeEffectOrdering.Final;
            AddFixedChild( TriggerNodeContainer = new StoryLimitedCollectionNode<ITriggerStoryEventOnListNode>("Trigger Node", null, 1, false ) );
        }

        public override void Do(EventUpdate update, Decision decision)
        {      
        }

        public override string GetDescriptionScript() { return null; }

        public void Do()
        {
            // The container is limited to one child, so only index 0 is checked. With no child,
            // the call does nothing.
            if( TriggerNodeContainer.NumChildren > 0 )
                (TriggerNodeContainer.GetChild(0) as ITriggerStoryEventOnListNode ).DoStoryEventOnList();
        }
    }
}
