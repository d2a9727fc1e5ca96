/*
 * Storylet step run through a single Do call.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{

    interface ISequencedStorylet
    {
        void Do();
    }
}
